/*
 * A serializable reply to adding items: a success flag plus error text, both fixed at
 * construction.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class AddItemsResponse
    {
        public AddItemsResponse(bool success, string errorText)
        {
            Success = success;
            ErrorText = errorText;
        }

        public bool Success { get; }

        public string ErrorText { get; }
    }
}
