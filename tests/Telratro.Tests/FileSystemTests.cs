/*
 * Tests the file system layer against a real temporary folder that is made for each test instance
 * and deleted recursively when the test is disposed. The watcher test records every event as one
 * formatted string in a blocking collection. Expect waits for a given string and then drains
 * whatever follows, so later assertions see both the awaited event and any stray ones. Moves go
 * through libc rename, so the watcher sees true renames. The other tests replace a file's
 * contents, send files and folders to a trash under XDG_DATA_HOME, and map a locked file to the
 * domain's exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Telratro.Core.Exceptions;
using Telratro.Core.FileSystem;
using Telratro.FileSystem;
using Xunit;

namespace Telratro.Tests
{
    public class FileSystemTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name keeps separate runs and test classes from sharing a folder; xUnit
        /// builds a new instance for each test, so each test also gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "FileSystemTests-" + Guid.NewGuid().ToString("N"));
        private readonly IFileSystem _fileSystem = new FileSystemProvider();

        public FileSystemTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the watched sub folders and the trash tree under
            // "data" that the tests leave behind.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Relative paths are written with forward slashes, such as "sub/b.txt", and the expected
        /// event strings embed the combined result, so they must match the watcher's FullPath
        /// exactly.
        /// </summary>
        private string PathOf(string relativePath) => Path.Combine(_dir, relativePath);

        // rename(2), as file managers and mv move files: Mono's File.Move links and unlinks instead,
        // which the file system reports as a created and a deleted file.
        [DllImport("libc", SetLastError = true)]
        private static extern int rename(string oldPath, string newPath);

        /// <summary>
        /// Nothing may be reported before Start. Create, modify, rename and delete must arrive with
        /// names relative to the watched root, and ignore-list entries must silence events until
        /// they are removed.
        /// </summary>
        [Fact]
        public void WatcherReportsChangesWithRelativeNamesAndSkipsIgnoredPaths()
        {
            Directory.CreateDirectory(PathOf("sub"));
            // A blocking collection lets the handlers add events from whichever thread raises
            // them, while the test thread waits on it with a timeout in Expect.
            var events = new BlockingCollection<string>();
            using (var watcher = _fileSystem.CreateWatcher(_dir))
            {
                watcher.FileCreated += (s, e) => events.Add($"Created {e.Name} {e.FullPath}");
                watcher.FileModified += (s, e) => events.Add($"Modified {e.Name} {e.FullPath}");
                watcher.FileDeleted += (s, e) => events.Add($"Deleted {e.Name} {e.FullPath}");
                watcher.FileRenamed += (s, e) => events.Add($"Renamed {e.OldName} {e.Name} {e.OldFullPath} {e.FullPath}");

                File.WriteAllText(PathOf("before-start.txt"), "x");
                // Writing a file before Start and then pausing gives a late event time to arrive,
                // so the empty check that follows shows the unstarted watcher really stayed
                // silent.
                Thread.Sleep(300);
                Assert.False(watcher.IsEnabled);
                Assert.Empty(events);

                watcher.Start();
                Assert.True(watcher.IsEnabled);
                File.WriteAllText(PathOf("a.txt"), "1");
                Expect(events, $"Created a.txt {PathOf("a.txt")}");
                File.AppendAllText(PathOf("a.txt"), "2");
                Expect(events, $"Modified a.txt {PathOf("a.txt")}");
                // rename returns 0 on success; checking it makes a failed move fail here rather
                // than surface later as a timeout in Expect.
                Assert.Equal(0, rename(PathOf("a.txt"), PathOf("b.txt")));
                Expect(events, $"Renamed a.txt b.txt {PathOf("a.txt")} {PathOf("b.txt")}");
                Assert.Equal(0, rename(PathOf("b.txt"), PathOf("sub/b.txt")));
                // A move into a sub folder is still a single rename, and both names stay relative
                // with a slash: "b.txt" becomes "sub/b.txt".
                Expect(events, $"Renamed b.txt sub/b.txt {PathOf("b.txt")} {PathOf("sub/b.txt")}");
                File.Delete(PathOf("sub/b.txt"));
                Expect(events, $"Deleted sub/b.txt {PathOf("sub/b.txt")}");

                // What the client writes itself is silenced, a folder with everything in it when
                // recursive, until it leaves the list.
                watcher.AddToIgnoreList("sub", false);
                // The entry is given with a backslash, yet the assertions below expect every event
                // under dl/new to be silenced.
                watcher.AddToIgnoreList(@"dl\new", true);
                Directory.CreateDirectory(PathOf("dl/new"));
                Thread.Sleep(200);
                File.WriteAllText(PathOf("dl/new/c.txt"), "3");
                File.WriteAllText(PathOf("sub/d.txt"), "4");
                // "sub" was listed non-recursively, so only the folder's own deletion is silenced;
                // the file created inside it must still be reported.
                Directory.Delete(PathOf("sub"), true);
                File.WriteAllText(PathOf("marker.txt"), "5");
                // marker.txt is not ignored and is written last. Its event marks the point by
                // which the earlier writes should have been reported, and the pause that follows
                // catches any stragglers.
                var seen = Expect(events, $"Created marker.txt {PathOf("marker.txt")}");
                Thread.Sleep(300);
                seen.AddRange(events.ToArray());
                // The leading space in " dl/new" matches the Name field of any event for the
                // ignored folder or its contents, never the FullPath, which has a slash there. The
                // trailing space in "Deleted sub " matches the folder itself but not "Deleted
                // sub/d.txt".
                Assert.DoesNotContain(seen, e => e.Contains(" dl/new") || e.StartsWith("Deleted sub "));
                // The parent "dl" is not on the list, so its creation is still reported.
                Assert.Contains(seen, e => e.StartsWith("Created dl "));
                Assert.Contains(seen, e => e.StartsWith("Created sub/d.txt "));

                // The entry is removed with forward slashes although it was added with a
                // backslash; the next modification of c.txt must be reported again.
                watcher.RemoveFromIgnoreList("dl/new");
                File.AppendAllText(PathOf("dl/new/c.txt"), "6");
                Expect(events, $"Modified dl/new/c.txt {PathOf("dl/new/c.txt")}");
            }
        }

        /// <summary>
        /// Waits (bounded) for the event, then for the watcher to fall quiet; returns the events
        /// taken on the way.
        /// </summary>
        private static List<string> Expect(BlockingCollection<string> events, string expected)
        {
            var seen = new List<string>();
            // A single ten-second deadline covers the whole search, so a steady stream of
            // unrelated events cannot stretch the wait.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!seen.Contains(expected))
            {
                // The remaining time is clamped at zero because TryTake rejects negative timeouts
                // other than infinite; with zero left it returns at once, and a false result fails
                // with the list of events seen so far.
                Assert.True(events.TryTake(out var next, deadline - DateTime.UtcNow > TimeSpan.Zero ? deadline - DateTime.UtcNow : TimeSpan.Zero),
                    $"No '{expected}' among: {string.Join("; ", seen)}");
                seen.Add(next);
            }
            // Draining until 200 ms pass without an event means the next Expect starts from a
            // quiet queue and cannot match leftovers from this step.
            while (events.TryTake(out var next, 200))
            {
                seen.Add(next);
            }
            return seen;
        }

        /// <summary>
        /// A successful replace must put the new text in the target and remove the replacement
        /// file. A replace onto a missing target must throw and leave the replacement untouched.
        /// </summary>
        [Fact]
        public void ReplaceWithSwapsContentsAndFailsForMissingFile()
        {
            File.WriteAllText(PathOf("target.txt"), "old");
            var replacement = _fileSystem.GetTempFile();
            File.WriteAllText(replacement.Path, "new");

            // The replacement is the temp file, whose Path the test filled directly.
            _fileSystem.GetFile(PathOf("target.txt")).ReplaceWith(replacement);

            Assert.Equal("new", File.ReadAllText(PathOf("target.txt")));
            Assert.False(replacement.Exists());

            // Windows' ERROR_FILE_NOT_FOUND, through the HRESULT the code raises.
            File.WriteAllText(PathOf("replacement.txt"), "kept");
            Assert.Throws<FileNotFoundException>(() => _fileSystem.GetFile(PathOf("missing.txt")).ReplaceWith(_fileSystem.GetFile(PathOf("replacement.txt"))));
            // The failed call must not consume or empty the replacement.
            Assert.Equal("kept", File.ReadAllText(PathOf("replacement.txt")));
        }

        [Fact]
        public void DeleteToRecycleBinRemovesFileAndFolderAndReportsErrors()
        {
            // Environment variables are process-wide, so the previous value is saved here and
            // restored in finally for the tests that run later.
            var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Pointing XDG_DATA_HOME inside the test folder puts the trash at data/Trash/files,
            // where its contents can be checked and are removed on disposal.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", PathOf("data"));
            try
            {
                File.WriteAllText(PathOf("f.txt"), "1");
                Directory.CreateDirectory(PathOf("folder/inner"));
                File.WriteAllText(PathOf("folder/inner/g.txt"), "2");

                _fileSystem.GetFile(PathOf("f.txt")).Delete(recycle: true);
                _fileSystem.GetDirectory(PathOf("folder")).Delete(recycle: true);

                Assert.False(_fileSystem.Exists(PathOf("f.txt")));
                Assert.False(_fileSystem.Exists(PathOf("folder")));
                Assert.Equal("1", File.ReadAllText(PathOf("data/Trash/files/f.txt")));
                // The folder goes to the trash with its whole tree, keeping the inner path.
                Assert.Equal("2", File.ReadAllText(PathOf("data/Trash/files/folder/inner/g.txt")));
                // Recycling a file that is already gone throws FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => _fileSystem.GetFile(PathOf("f.txt")).Delete(recycle: true));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            }

            // A sharing violation (Win32 error 32) becomes the domain's FileInUseException.
            File.WriteAllText(PathOf("locked.txt"), "3");
            // FileShare.None on an open stream holds the lock only while OpenRead runs inside the
            // using block.
            using (new FileStream(PathOf("locked.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Throws<FileInUseException>(() => _fileSystem.GetFile(PathOf("locked.txt")).OpenRead());
            }
        }
    }
}
