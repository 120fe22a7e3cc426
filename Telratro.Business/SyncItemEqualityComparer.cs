/*
 * Decides whether two sync items describe the same content. They must agree on being a directory
 * and on relative path, compared with the path comparer; directories are then equal, while files
 * also need equal size and matching hashes. A missing hash is computed from the file under the
 * sync folder and stored on the item, so Equals may read the disk and change its arguments.
 * GetHashCode uses only path and directory flag, which Equals always requires to match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Utils;
using Telratro.Utils.Collections;
using Telratro.Utils.IO;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace Telratro.Business
{
    internal class SyncItemEqualityComparer : IEqualityComparer<SyncItem>
    {
        private static readonly SyncItemEqualityComparer _default = new SyncItemEqualityComparer();

        private SyncItemEqualityComparer() {}

        public static SyncItemEqualityComparer Default
        {
            get { return _default; }
        }

        public bool Equals(SyncItem x, SyncItem y)
        {
            if (x.IsDirectory != y.IsDirectory)
                return false;

            if (!PathHelper.PathComparer.Equals(x.RelativePath, y.RelativePath))
                return false;

            if (x.IsDirectory)
                return true;

            if (x.Size != y.Size)
                return false;

            return HaveSameHash(x, y);
        }

        private static bool HaveSameHash(SyncItem x, SyncItem y)
        {
            //Do not compute if both are null
            if (x.MD5.IsNullOrEmpty() && y.MD5.IsNullOrEmpty()
                && x.SHA1.IsNullOrEmpty() && y.SHA1.IsNullOrEmpty())
                return true;

            // If either file cannot be read the items are reported as different.
            if (!ComputeHashes(x))
                return false;

            if (!ComputeHashes(y))
                return false;

            //compare md5 only if both are filled
            if (!x.MD5.IsNullOrEmpty() && !y.MD5.IsNullOrEmpty() && !ByteArrayComparer.Default.Equals(x.MD5, y.MD5))
                return false;

            //compare sha1 only if both are filled
            if (!x.SHA1.IsNullOrEmpty() && !y.SHA1.IsNullOrEmpty() && !ByteArrayComparer.Default.Equals(x.SHA1, y.SHA1))
                return false;

            // Reached when no hash kind filled on both sides disagrees, including when no kind is
            // filled on both.
            return true;
        }

        private static bool ComputeHashes(SyncItem item)
        {
            // With both hashes known for the item no file read happens here. A missing one is
            // worked out from the file, so that two items always share a kind to compare.
            if (item.MD5 != null && item.SHA1 != null)
                return true;

            try
            {
                using (FileStream stream = File.OpenRead(Path.Combine(Services.SettingsProvider.Settings.SyncFolder, item.RelativePath)))
                using (var md5 = MD5.Create())
                using (var sha1 = SHA1.Create())
                {
                    // The file is read once in 8 KB chunks, each chunk feeding both hash
                    // algorithms.
                    var buffer = new byte[8192];

                    int bytesRead;
                    while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        md5.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                        sha1.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                    }
                    // A zero-length final block finishes each computation so Hash can be read.
                    md5.TransformFinalBlock(buffer, 0, 0);
                    sha1.TransformFinalBlock(buffer, 0, 0);
                    // Only hashes that were null are filled; values already on the item are kept
                    // even if the file now differs.
                    item.MD5 = item.MD5 ?? md5.Hash;
                    item.SHA1 = item.SHA1 ?? sha1.Hash;
                    return true;
                }
            }
            catch (DirectoryNotFoundException) {}
            catch (FileNotFoundException) {}
            catch (UnauthorizedAccessException) {}
            catch (IOException) {}

            // Reached only when one of the listed I/O exceptions was caught; any other exception
            // propagates.
            return false;
        }

        public int GetHashCode(SyncItem obj)
        {
            if (obj == null || obj.RelativePath == null)
                return 0;

            // Combines the path hash with the directory flag, so items equal under Equals always
            // get the same value.
            return PathHelper.PathComparer.GetHashCode(obj.RelativePath) ^ obj.IsDirectory.GetHashCode();
        }
    }
}
