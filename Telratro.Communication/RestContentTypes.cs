/*
 * Media types for request or response bodies. They are vendor-specific JSON types for share, link
 * share, rename and move, plus plain application/json.
 */
namespace Telratro.Communication
{
    internal static class RestContentTypes
    {
        #region PUBLIC CONSTANTS

        /// <summary>
        /// The AccessLink type reuses the share media type rather than having one of its own.
        /// </summary>
        public const string AccessLink = "application/vnd.telratro.share+json";
        public const string LinkShare = "application/vnd.telratro.share.link+json";
        public const string Rename = "application/vnd.telratro.rename+json";
        public const string Move = "application/vnd.telratro.move+json";
        public const string ApplicationJson = "application/json";

        #endregion
    }
}
