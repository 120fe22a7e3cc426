/*
 * A serializable request that carries an array of path strings in a read-only property.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class AddItemsRequest
    {
        public AddItemsRequest(string[] paths)
        {
            Paths = paths;
        }

        public string[] Paths { get; }
    }
}
