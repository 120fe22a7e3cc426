using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Telratro.Utils
{
    public static class StringExtensions
    {
        private static readonly Regex _emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        /// <summary>
        /// Same as <see cref="string.IsNullOrEmpty"/>, callable as an extension.
        /// </summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Puts <paramref name="indentation"/> at the start of every non-empty line of the text.
        /// </summary>
        public static string Indent(this string text, string indentation)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var sb = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Length > 0)
                {
                    sb.Append(indentation).Append(lines[i]);
                }
                if (i < lines.Length - 1)
                {
                    sb.Append(Environment.NewLine);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tells whether <paramref name="value"/> occurs in the text under <paramref name="comparison"/>.
        /// </summary>
        public static bool Contains(this string text, string value, StringComparison comparison)
        {
            return text.IndexOf(value, comparison) >= 0;
        }

        /// <summary>
        /// Joins the strings with <paramref name="separator"/>.
        /// </summary>
        public static string Join(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        /// <summary>
        /// Upper-cases the first character under the current culture.
        /// </summary>
        public static string Capitalize(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return char.ToUpper(text[0], CultureInfo.CurrentCulture) + text.Substring(1);
        }

        /// <summary>
        /// Tells whether the text has the shape of an e-mail address (local part, @, domain with a dot).
        /// </summary>
        public static bool IsValidEmail(this string text)
        {
            return !string.IsNullOrEmpty(text) && _emailRegex.IsMatch(text.Trim());
        }

        /// <summary>
        /// Tells whether the text is a well-formed URI of the given kind.
        /// </summary>
        public static bool IsValidUrl(this string text, UriKind kind)
        {
            return !string.IsNullOrEmpty(text) && Uri.IsWellFormedUriString(text, kind);
        }
    }
}
