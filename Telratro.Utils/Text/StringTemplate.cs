using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Telratro.Utils.Text
{
    /// <summary>
    /// Formats templates with named placeholders, such as "Rename {OldRelativePath} to {Item}",
    /// whose values are read from the public properties or fields of an object (an anonymous
    /// object, an entity, an action...).
    /// </summary>
    public static class StringTemplate
    {
        /// <summary>
        /// Replaces each {Name} or {Name:format} with the member Name of <paramref name="values"/>
        /// (exact name first, then ignoring case), written with the format under the current
        /// culture when the value is formattable, or with ToString otherwise; a null value writes
        /// nothing. "{{" and "}}" write single braces. A placeholder naming no member is kept as
        /// it is.
        /// </summary>
        public static string Format(this string template, object values)
        {
            if (string.IsNullOrEmpty(template))
            {
                return template;
            }

            var sb = new StringBuilder(template.Length);
            int i = 0;
            while (i < template.Length)
            {
                char c = template[i];
                if ((c == '{' || c == '}') && i + 1 < template.Length && template[i + 1] == c)
                {
                    sb.Append(c);
                    i += 2;
                    continue;
                }

                if (c == '{')
                {
                    int end = template.IndexOf('}', i + 1);
                    if (end > i)
                    {
                        var placeholder = template.Substring(i + 1, end - i - 1);
                        string replacement;
                        if (TryResolve(placeholder, values, out replacement))
                        {
                            sb.Append(replacement);
                            i = end + 1;
                            continue;
                        }
                    }
                }

                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        private static bool TryResolve(string placeholder, object values, out string replacement)
        {
            replacement = null;
            var colon = placeholder.IndexOf(':');
            var name = (colon >= 0 ? placeholder.Substring(0, colon) : placeholder).Trim();
            var format = colon >= 0 ? placeholder.Substring(colon + 1) : null;
            if (name.Length == 0 || values == null || !name.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
            {
                return false;
            }

            object value;
            if (!TryGetMemberValue(values, name, out value))
            {
                return false;
            }

            var formattable = value as IFormattable;
            replacement = formattable != null
                ? formattable.ToString(format, CultureInfo.CurrentCulture)
                : Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
            return true;
        }

        private static bool TryGetMemberValue(object values, string name, out object value)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var type = values.GetType();

            var property = type.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0 && p.CanRead)
                               .OrderBy(p => p.Name == name ? 0 : 1)
                               .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (property != null)
            {
                value = property.GetValue(values, null);
                return true;
            }

            var field = type.GetFields(flags)
                            .OrderBy(f => f.Name == name ? 0 : 1)
                            .FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (field != null)
            {
                value = field.GetValue(values);
                return true;
            }

            value = null;
            return false;
        }
    }
}
