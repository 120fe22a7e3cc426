using System;

namespace Telratro.Utils.Net
{
    public static class UriBuilderExtensions
    {
        /// <summary>
        /// Appends "name=value" (already escaped) to the query, after an '&amp;' when the query
        /// is not empty, and returns the same builder.
        /// </summary>
        public static UriBuilder AppendQueryParameter(this UriBuilder builder, string parameter)
        {
            var query = builder.Query;
            if (query.StartsWith("?"))
            {
                query = query.Substring(1);
            }
            builder.Query = query.Length == 0 ? parameter : query + "&" + parameter;
            return builder;
        }
    }
}
