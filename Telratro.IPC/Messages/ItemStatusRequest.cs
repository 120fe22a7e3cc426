/*
 * A serializable request that carries a single path string, fixed at construction.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class ItemStatusRequest
    {
        public ItemStatusRequest(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
