/*
 * A serializable reply that wraps one ShellItemStatus value, set once by the constructor.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class ItemStatusResponse
    {
        public ItemStatusResponse(ShellItemStatus status)
        {
            Status = status;
        }

        public ShellItemStatus Status { get; }
    }
}
