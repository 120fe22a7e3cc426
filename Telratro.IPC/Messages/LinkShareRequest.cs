/*
 * A serializable request that carries an IList of file strings, kept as the reference that was
 * passed in.
 */
using System;
using System.Collections.Generic;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class LinkShareRequest
    {
        public LinkShareRequest(IList<string> files)
        {
            Files = files;
        }

        public IList<string> Files { get; }
    }
}
