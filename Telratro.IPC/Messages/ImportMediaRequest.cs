/*
 * A serializable request that carries an array of path strings, read-only after construction.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class ImportMediaRequest
    {
        public ImportMediaRequest(string[] paths)
        {
            Paths = paths;
        }

        public string[] Paths { get; }
    }
}
