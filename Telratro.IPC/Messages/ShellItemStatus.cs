namespace Telratro.IPC.Messages
{
    /// <summary>
    /// The overlay state of one item, as the app reports it.
    /// </summary>
    public enum ShellItemStatus
    {
        None,
        UpToDate,
        Synchronizing,
        Error,
        Ignored
    }
}
