using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Telratro.Utils.IO
{
    /// <summary>
    /// Compares and splits paths the way Windows does: case-insensitively, with '\' and '/' as
    /// equivalent separators and a trailing separator ignored. Works on absolute paths and on
    /// paths relative to the sync folder alike, and never checks that a path exists.
    /// </summary>
    public static class PathHelper
    {
        private const char Separator = '\\';

        private static readonly IEqualityComparer<string> _pathComparer = new PathEqualityComparer();

        /// <summary>
        /// Equality of paths under the rules above.
        /// </summary>
        public static IEqualityComparer<string> PathComparer
        {
            get { return _pathComparer; }
        }

        /// <summary>
        /// Appends the platform separator unless the path already ends with a separator. Null and
        /// the empty relative path (the root) are returned as they are.
        /// </summary>
        public static string EnsureFinalSeparator(this string path)
        {
            if (string.IsNullOrEmpty(path) || UncheckedPath.IsSeparator(path[path.Length - 1]))
            {
                return path;
            }
            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Removes the trailing separators, except the one of a root such as "C:\".
        /// </summary>
        public static string EnsureNoFinalSeparator(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            var rootLength = GetPathRoot(path).Length;
            var end = path.Length;
            while (end > rootLength && UncheckedPath.IsSeparator(path[end - 1]))
            {
                end--;
            }
            return path.Substring(0, end);
        }

        /// <summary>
        /// The path of <paramref name="path"/> relative to <paramref name="basePath"/>: empty when
        /// both are the same, null when the path is not under the base.
        /// </summary>
        public static string GetRelativePath(string path, string basePath)
        {
            if (path == null || basePath == null)
            {
                return null;
            }
            if (IsSamePathAs(path, basePath))
            {
                return string.Empty;
            }
            if (!IsDescendantOf(path, basePath))
            {
                return null;
            }

            var baseLength = EnsureNoFinalSeparator(basePath).Length;
            return EnsureNoFinalSeparator(path).Substring(baseLength).TrimStart('\\', '/');
        }

        /// <summary>
        /// The deepest path that contains both paths ("a\b\c" and "a\d" give "a"); empty when they
        /// share no directory.
        /// </summary>
        public static string GetCommonAncestor(string path1, string path2)
        {
            if (path1 == null || path2 == null)
            {
                return string.Empty;
            }

            var key1 = ToKey(path1);
            var key2 = ToKey(path2);
            for (int i = Math.Min(key1.Length, key2.Length); i > 0; i--)
            {
                if (string.CompareOrdinal(key1, 0, key2, 0, i) != 0)
                {
                    continue;
                }
                bool boundary = key1[i - 1] == Separator ||
                                ((i == key1.Length || key1[i] == Separator) && (i == key2.Length || key2[i] == Separator));
                if (boundary)
                {
                    return EnsureNoFinalSeparator(path1.Substring(0, i));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The root of the path: "C:\" (or "C:"), "\\server\share", a leading separator, or empty
        /// for a relative path.
        /// </summary>
        public static string GetPathRoot(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            if (path.Length >= 2 && char.IsLetter(path[0]) && path[1] == ':')
            {
                return path.Length >= 3 && UncheckedPath.IsSeparator(path[2]) ? path.Substring(0, 3) : path.Substring(0, 2);
            }
            if (path.Length >= 2 && UncheckedPath.IsSeparator(path[0]) && UncheckedPath.IsSeparator(path[1]))
            {
                // UNC: \\server\share
                int index = 2;
                int separators = 0;
                while (index < path.Length)
                {
                    if (UncheckedPath.IsSeparator(path[index]) && ++separators == 2)
                    {
                        break;
                    }
                    index++;
                }
                return path.Substring(0, index);
            }
            return UncheckedPath.IsSeparator(path[0]) ? path.Substring(0, 1) : string.Empty;
        }

        /// <summary>
        /// Tells whether <paramref name="path"/> contains <paramref name="other"/> (and is not the
        /// same path).
        /// </summary>
        public static bool IsAncestorOf(this string path, string other)
        {
            return IsDescendantOf(other, path);
        }

        /// <summary>
        /// Tells whether <paramref name="path"/> lies under <paramref name="ancestor"/> (and is not
        /// the same path). Every relative path lies under the empty relative path.
        /// </summary>
        public static bool IsDescendantOf(this string path, string ancestor)
        {
            if (path == null || ancestor == null)
            {
                return false;
            }

            var key = ToKey(path);
            var ancestorKey = ToKey(ancestor);
            if (ancestorKey.Length == 0)
            {
                return key.Length > 0 && GetPathRoot(key).Length == 0;
            }
            if (key.Length <= ancestorKey.Length || !key.StartsWith(ancestorKey, StringComparison.Ordinal))
            {
                return false;
            }
            return ancestorKey[ancestorKey.Length - 1] == Separator || key[ancestorKey.Length] == Separator;
        }

        /// <summary>
        /// Tells whether both paths name the same location; two nulls are the same.
        /// </summary>
        public static bool IsSamePathAs(this string path, string other)
        {
            if (path == null || other == null)
            {
                return path == null && other == null;
            }
            return string.Equals(ToKey(path), ToKey(other), StringComparison.Ordinal);
        }

        /// <summary>
        /// Tells whether the text is in Unicode normalization form C (composed characters, as
        /// Windows writes them; macOS writes form D).
        /// </summary>
        public static bool IsNFC(string text)
        {
            return text == null || text.IsNormalized(NormalizationForm.FormC);
        }

        /// <summary>
        /// Converts the text to Unicode normalization form C.
        /// </summary>
        public static string ToNFC(string text)
        {
            return text == null ? null : text.Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Tells whether the path holds only characters Windows accepts in a path: no control
        /// characters and none of &lt; &gt; " | ? *, and ':' only after a drive letter.
        /// </summary>
        public static bool IsPathValid(string path)
        {
            if (path == null)
            {
                return false;
            }
            for (int i = 0; i < path.Length; i++)
            {
                var c = path[i];
                if (c < 32 || c == '<' || c == '>' || c == '"' || c == '|' || c == '?' || c == '*')
                {
                    return false;
                }
                if (c == ':' && !(i == 1 && char.IsLetter(path[0])))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The form in which paths are compared: '\' separators, no trailing separator except a
        /// root's, upper case. It keeps the character positions of the trimmed path.
        /// </summary>
        private static string ToKey(string path)
        {
            return EnsureNoFinalSeparator(path).Replace('/', Separator).ToUpperInvariant();
        }

        private class PathEqualityComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return IsSamePathAs(x, y);
            }

            public int GetHashCode(string obj)
            {
                return obj == null ? 0 : StringComparer.Ordinal.GetHashCode(ToKey(obj));
            }
        }
    }
}
