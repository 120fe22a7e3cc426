namespace Telratro.Core.Messages
{
    /// <summary>
    /// States are listed in the order an import moves through them.
    /// </summary>
    public enum FileImportProgressState
    {
        Scanning,
        Copying,
        Complete,

        // The UI's names: an import is Active from its first message (Scanning) and Ended with
        // its last one (Complete).
        Active = Scanning,
        Ended = Complete
    }
}
