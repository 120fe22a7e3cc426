using System;

namespace Telratro.IPC.Messages
{
    /// <summary>
    /// Answered by the app; the present shell code sends LinkShareRequest instead.
    /// </summary>
    [Serializable]
    public class AccessLinkRequest
    {
        public AccessLinkRequest(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
