/*
 * A serializable reply that carries one link string, fixed at construction.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class LinkShareResponse
    {
        public LinkShareResponse(string link)
        {
            Link = link;
        }

        public string Link { get; }
    }
}
