using System.IO;

namespace Telratro.Utils.IO
{
    /// <summary>
    /// Path operations that, unlike <see cref="Path"/>, neither reject invalid characters nor
    /// limit the length, so they work on any path a server or a file system reports. Both '\' and
    /// '/' count as separators.
    /// </summary>
    public static class UncheckedPath
    {
        /// <summary>
        /// Joins two paths with the platform separator; a rooted <paramref name="path2"/> is
        /// returned as is, and an empty part leaves the other.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }
            if (string.IsNullOrEmpty(path1) || PathHelper.GetPathRoot(path2).Length > 0)
            {
                return path2;
            }
            return IsSeparator(path1[path1.Length - 1])
                ? path1 + path2
                : path1 + Path.DirectorySeparatorChar + path2;
        }

        /// <summary>
        /// The part before the last separator. Null when the path is null, is a root or has no
        /// directory part (a top-level name such as "a.txt").
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var root = PathHelper.GetPathRoot(path);
            var end = path.Length;
            // A trailing separator is not a name of its own: "a\b\" has the directory "a".
            while (end > root.Length && IsSeparator(path[end - 1]))
            {
                end--;
            }
            if (end <= root.Length)
            {
                return null;
            }

            var index = LastSeparator(path, end - 1);
            if (index < root.Length)
            {
                return root.Length > 0 ? root : null;
            }
            while (index > root.Length && IsSeparator(path[index - 1]))
            {
                index--;
            }
            return path.Substring(0, index);
        }

        /// <summary>
        /// The part after the last separator; empty when the path ends with a separator.
        /// </summary>
        public static string GetFileName(string path)
        {
            if (path == null)
            {
                return null;
            }
            var index = LastSeparator(path, path.Length - 1);
            return path.Substring(index + 1);
        }

        internal static bool IsSeparator(char c)
        {
            return c == '\\' || c == '/';
        }

        private static int LastSeparator(string path, int startIndex)
        {
            for (int i = startIndex; i >= 0; i--)
            {
                if (IsSeparator(path[i]))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
