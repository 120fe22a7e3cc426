/*
 * A serializable request whose only payload is an array of file strings.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class AvailableMenuItemsRequest
    {
        public AvailableMenuItemsRequest(string[] files)
        {
            Files = files;
        }

        public string[] Files { get; }
    }
}
