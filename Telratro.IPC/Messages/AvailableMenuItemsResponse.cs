/*
 * A serializable reply that wraps one AvailableMenuItems value, set by the constructor and
 * read-only afterwards.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class AvailableMenuItemsResponse
    {
        public AvailableMenuItemsResponse(AvailableMenuItems availableMenuItems)
        {
            AvailableMenuItems = availableMenuItems;
        }

        public AvailableMenuItems AvailableMenuItems { get; }
    }
}
