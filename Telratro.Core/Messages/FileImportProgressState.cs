/*
 * Names the stages of a file import: scanning, copying and complete.
 */
namespace Telratro.Core.Messages
{
    public enum FileImportProgressState
    {
        Scanning,
        Copying,
        Complete
    }
}
