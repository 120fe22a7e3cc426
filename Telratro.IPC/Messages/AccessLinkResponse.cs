/*
 * A serializable reply that carries one link string, fixed when it is constructed.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class AccessLinkResponse
    {
        public AccessLinkResponse(string link)
        {
            Link = link;
        }

        public string Link { get; }
    }
}
