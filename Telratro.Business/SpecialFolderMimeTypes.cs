/*
 * Holds the content-type constant that marks the auto-upload folder.
 */
namespace Telratro.Business
{
    internal class SpecialFolderMimeTypes
    {
        public const string AutoUploadFolder = "application/vnd.telratro.item.camera.upload";
    }
}
