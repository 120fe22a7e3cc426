/*
 * A serializable reply with a success flag and error text, both set once in the constructor.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class ImportMediaResponse
    {
        public ImportMediaResponse(bool success, string errorText)
        {
            Success = success;
            ErrorText = errorText;
        }

        public bool Success { get; }

        public string ErrorText { get; }
    }
}
