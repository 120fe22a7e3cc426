using System;

namespace Telratro.IPC.Messages
{
    /// <summary>
    /// The context menu entries the app offers. The app and the shell name the same flags differently,
    /// so each value has both names.
    /// </summary>
    [Flags]
    public enum AvailableMenuItems
    {
        None = 0,
        CreateAccessLink = 1,
        ShowShareLinkButton = CreateAccessLink,
        CreateEmailLink = 2,
        ShowShareByEmailButton = CreateEmailLink,
        AddToTelratro = 4,
        ShowAddItemsButton = AddToTelratro
    }
}
