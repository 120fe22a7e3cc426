using System;

namespace Telratro.Utils
{
    public static class UriExtensions
    {
        /// <summary>
        /// Appends a relative path to the URI, keeping the base's last segment
        /// ("http://h/a" with "b/c" gives "http://h/a/b/c").
        /// </summary>
        public static Uri CombineWith(this Uri baseUri, string relativePath)
        {
            var text = baseUri.AbsoluteUri;
            if (!text.EndsWith("/"))
            {
                text += "/";
            }
            return new Uri(new Uri(text), (relativePath ?? string.Empty).TrimStart('/'));
        }
    }
}
