/*
 * Supplies a new random GUID on every call through IGuidProvider.
 */
using System;
using Telratro.Core;

namespace Telratro.Business
{
    public class GuidProvider : IGuidProvider
    {
        public Guid CreateGuid()
        {
            return Guid.NewGuid();
        }
    }
}
