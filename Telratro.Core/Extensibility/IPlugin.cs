/*
 * Declares a named, versioned plugin that receives its host when initialized.
 */
using System;

namespace Telratro.Core.Extensibility
{
    public interface IPlugin
    {
        String Name { get; }
        Version Version { get; }
        void Initialize(IPluginHost host);
    }
}
