using System;

namespace Telratro.IPC.Messages
{
    /// <summary>
    /// The context menu entries the app offers.
    /// </summary>
    [Flags]
    public enum AvailableMenuItems
    {
        None = 0,
        ShowShareLinkButton = 1,
        ShowShareByEmailButton = 2,
        ShowAddItemsButton = 4
    }
}
