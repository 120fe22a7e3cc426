/*
 * Copies outside content into the sync folder on background tasks. ImportSpecificItems copies the
 * given files and directories, each under its own name, into the top of the sync folder with shell
 * progress UI, and posts any error as a message. ImportMediaFromDevice first posts a prompt
 * message whose handler confirms the import and chooses the target directory name. It then scans
 * the device breadth-first for media files by extension, queuing each whose copy is missing or
 * differs in date or size. Finally it copies the queue, posting progress messages under one import
 * id that a receiver can use to abort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using log4net;
using Telratro.Core;
using Telratro.Core.FileSystem;
using Telratro.Core.Messages;
using static Telratro.Core.Services;
using Telratro.Utils;
using Telratro.Utils.Collections;
using Telratro.Utils.IO;
using Path = Pri.LongPath.Path;
using ErrorEventArgs = Telratro.Core.Messages.ErrorEventArgs;


namespace Telratro.Business
{
    public class FileImportManager : IFileImportManager
    {
        // Inside namespace Telratro.Business these names would bind to the classes, not to the services.
        private static Core.ISettingsProvider SettingsProvider => Core.Services.SettingsProvider;

        private static readonly ILog _log = LogManager.GetLogger(typeof(FileImportManager));

        /// <summary>
        /// Lower-case extensions without the dot, matched after IsMediaFile trims and lower-cases
        /// the file's extension.
        /// </summary>
        private static readonly string[] _mediaExtensions = new string[]
        { 
                                                          "jpg", "jpeg", "png", "tif", "bmp", "tiff", "psd", "gif", "tga", "pcx", "ico", "pgm", "ppm", "pbm", "emf",
                                                          "mpg", "mpeg", "avi", "wmv", "mov", "rm", "divx", "mkv", "mp4", "h264", "flv", "vob"
        };


        private readonly IFileSystem _fileSystem;

        public FileImportManager()
        {
            // The file system service is captured once, at construction.
            _fileSystem = FileSystem;
        }

        public void ImportSpecificItems(IEnumerable<string> paths)
        {
            // The sync folder is read on the calling thread, so the copy uses the folder set when
            // the import was requested.
            string syncFolder = SettingsProvider.Settings.SyncFolder;
            Task.Factory.StartNew(() =>
            {
                AddItems(paths, syncFolder);
            });
        }

        public void ImportMediaFromDevice(string rootPath)
        {
            // Runs on a background task because the prompt, scan and copy all block.
            Task.Factory.StartNew(() => ImportMedia(rootPath));
        }

        private void ImportMedia(string rootPath)
        {
            var eventArgs = new ImportMediaPromptEventArgs();
            eventArgs.SourceRootPath = rootPath;
            eventArgs.TargetDirectoryName = GetDeviceName(rootPath);
            eventArgs.AutoImportOnDetect = Shell.AutoImportOnDeviceConnected;

            // Handlers fill in the event args. When no handler sets Handled and Import, nothing is
            // imported and the auto-import setting is left unchanged.
            Messenger.Default.Post(this, eventArgs);

            if (eventArgs.Handled && eventArgs.Import)
            {
                // Stores the auto-import choice only after a confirmed import.
                Shell.AutoImportOnDeviceConnected = eventArgs.AutoImportOnDetect;

                // The handler may have replaced the suggested device name, so the target is built
                // from the value returned in the event args.
                string targetPath = Path.Combine(SettingsProvider.Settings.SyncFolder, eventArgs.TargetDirectoryName);

                var targetRoot = _fileSystem.GetDirectory(targetPath);
                var sourceRoot = _fileSystem.GetDirectory(rootPath);

                if (!sourceRoot.Exists())
                {
                    return;
                }

                // A fresh id per import lets receivers group the scanning, copying and completion
                // messages of one run.
                string importId = Guid.NewGuid().ToString();
                var scanResult = ScanMediaFiles(importId, sourceRoot, targetRoot);
                ImportMedia(importId, scanResult);
            }
        }

        /// <summary>
        /// Tries the volume label first, then the Description of the matching Win32_LogicalDisk
        /// entry, and otherwise returns null. A missing label caught as IOException falls through
        /// to the WMI query.
        /// </summary>
        private static string GetDeviceName(string rootPath)
        {
            try
            {
                var driveInfo = new DriveInfo(rootPath);
                if (!driveInfo.VolumeLabel.IsNullOrEmpty())
                {
                    return driveInfo.VolumeLabel;
                }
            }

            catch (IOException)
            {
                //This happens sometimes on devices that don't return a volumelabel for the Drive, e.g. a Windows Phone
            }

            // A root such as E:\ becomes E:, matching the Name field of Win32_LogicalDisk.
            // Backslashes and quotes are then escaped for the WQL string literal.
            var driveLetter = rootPath.TrimEnd('\\');
            using (var query = new ManagementObjectSearcher(string.Format("select * from Win32_LogicalDisk where Name='{0}'", driveLetter.Replace("\\", "\\\\").Replace("'", "\\'"))))
            using (var disks = query.Get())
            {
                var result = disks.Cast<ManagementObject>().FirstOrDefault();
                if (result != null)
                {
                    return (string)result.GetPropertyValue("Description");
                }
            }

            return null;
        }

        /// <summary>
        /// The counters are captured by the lambda, so each progress message carries the current
        /// counts. The receiver's Abort flag is checked before and after each file. The Complete
        /// message is still sent after an abort.
        /// </summary>
        private void ImportMedia(string importId, ScanResult scanResult)
        {
            int copiedFiles = 0;
            int totalFiles = scanResult.Tasks.Length;
            long copiedSize = 0;
            long totalSize = scanResult.TotalSize;
            int errorCount = 0;

            Func<FileImportProgressState, string, bool> reportProgress = (state, path) =>
            {
                var args = new FileImportProgressEventArgs(importId, state, path, totalFiles, copiedFiles, totalSize, copiedSize, errorCount);
                Messenger.Default.Post(this, args);
                return args.Abort;
            };

            foreach (var task in scanResult.Tasks)
            {
                IFileItem sourceFile = task.SourceFile;
                IFileItem targetFile = task.TargetFile;

                if (reportProgress(FileImportProgressState.Copying, task.SourceFile.Path))
                {
                    break;
                }

                try
                {                    
                    // Size is read before copying, so a file whose size cannot be read is counted
                    // as an error and not copied.
                    long fileSize = sourceFile.Size;

                    targetFile.Parent.Create();
                    sourceFile.CopyTo(targetFile.Path);
                    copiedFiles++;
                    copiedSize += fileSize;
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Error importing file: {0}", sourceFile.Path), ex);
                    errorCount++;
                }
                if (reportProgress(FileImportProgressState.Copying, sourceFile.Path))
                {
                    break;
                }
            }

            reportProgress(FileImportProgressState.Complete, null);
        }

        /// <summary>
        /// Posts the Scanning message before the walk, then visits directories from a queue,
        /// nearest the root first. A directory whose listing throws is logged and skipped together
        /// with everything below it.
        /// </summary>
        private ScanResult ScanMediaFiles(string importId, IDirectoryItem sourceRoot, IDirectoryItem targetRoot)
        {
            Messenger.Default.Post(this, new FileImportProgressEventArgs(importId, FileImportProgressState.Scanning, null, 0, 0, 0, 0, 0));

            var tasks = new List<FileImportTask>();

            var queue = new Queue<IDirectoryItem>();
            long totalSize = 0;

            queue.Enqueue(sourceRoot);

            while (queue.Count > 0)
            {
                var dir = queue.Dequeue();
                try
                {
                    foreach (var child in dir.GetChildren())
                    {
                        var file = child as IFileItem;
                        var childDirectory = child as IDirectoryItem;
                        if (file != null)
                        {
                            if (IsMediaFile(file.Path))
                            {
                                // Mirrors the source layout under the target. E:\DCIM\100\a.jpg
                                // from root E:\ becomes DCIM\100\a.jpg inside the target
                                // directory.
                                string relativePath = PathHelper.GetRelativePath(file.Path, sourceRoot.Path);
                                var targetPath = Path.Combine(targetRoot.Path, relativePath);

                                var targetFile = _fileSystem.GetFile(targetPath);
                                // A target with the same timestamp and size counts as already
                                // imported and is left out of the tasks and of the total size.
                                if (!targetFile.Exists() || targetFile.ModificationDateUtc != file.ModificationDateUtc || targetFile.Size != file.Size)
                                {
                                    var task = new FileImportTask(file, targetFile);
                                    tasks.Add(task);
                                    totalSize += file.Size;
                                }
                            }
                        }
                        else if (childDirectory != null)
                        {
                            queue.Enqueue(childDirectory);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Error scanning directory", ex);
                }
            }

            return new ScanResult(tasks.ToArray(), totalSize);
        }

        private class ScanResult
        {
            private readonly FileImportTask[] _tasks;
            private readonly long _totalSize;

            public ScanResult(FileImportTask[] tasks, long totalSize)
            {
                _tasks = tasks;
                _totalSize = totalSize;
            }

            public FileImportTask[] Tasks
            {
                get { return _tasks; }
            }

            public long TotalSize
            {
                get { return _totalSize; }
            }
        }

        private class FileImportTask
        {
            private readonly IFileItem _sourceFile;
            private readonly IFileItem _targetFile;

            public FileImportTask(IFileItem sourceFile, IFileItem targetFile)
            {
                _sourceFile = sourceFile;
                _targetFile = targetFile;
            }

            public IFileItem SourceFile
            {
                get { return _sourceFile; }
            }

            public IFileItem TargetFile
            {
                get { return _targetFile; }
            }
        }

        /// <summary>
        /// An empty or missing extension returns false. A.JPG becomes jpg and matches.
        /// </summary>
        private static bool IsMediaFile(string path)
        {
            string fileExtension = Path.GetExtension(path);

            if (fileExtension.IsNullOrEmpty())
            {
                return false;
            }

            fileExtension = fileExtension.Trim('.').ToLower();

            return fileExtension.In(_mediaExtensions);
        }

        /// <summary>
        /// Each path is treated as a directory when one exists there and otherwise as a file. An
        /// exception rethrown by either copy stops the remaining paths and is posted as an error
        /// message.
        /// </summary>
        private void AddItems(IEnumerable<string> paths, string syncFolder)
        {
            try
            {
                foreach (string path in paths)
                {
                    var dir = _fileSystem.GetDirectory(path);
                    if (dir.Exists())
                    {
                        AddDirectory(dir, syncFolder);
                    }
                    else
                    {
                        AddFile(_fileSystem.GetFile(path), syncFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                Messenger.Default.Post(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Copies into the sync folder root under the directory's own name. A cancel from the shell
        /// UI is swallowed. Other errors are logged and rethrown to AddItems.
        /// </summary>
        private static void AddDirectory(IDirectoryItem dir, string syncFolder)
        {
            var targetPath = Path.Combine(syncFolder, dir.Name);

            try
            {
                dir.CopyTo(targetPath, showUI: true);
            }
            catch (OperationCanceledException)
            {
                // user canceled; do nothing
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Error copying directory '{0}' to '{1}': {2}", dir.Path, targetPath, ex);
                throw;
            }            
        }

        /// <summary>
        /// Same rules as AddDirectory, applied to a single file.
        /// </summary>
        private static void AddFile(IFileItem file, string syncFolder)
        {
            var targetPath = Path.Combine(syncFolder, file.Name);

            try
            {
                file.CopyTo(targetPath, showUI: true);
            }
            catch (OperationCanceledException)
            {
                // user canceled; do nothing
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Error copying directory '{0}' to '{1}': {2}", file.Path, targetPath, ex);
                throw;
            }            
        }
    }
}
