// Stand-in for Pri.LongPath.Directory (the package is not served): the members the code calls,
// handed on to System.IO.Directory.
namespace Pri.LongPath
{
    public static class Directory
    {
        public static bool Exists(string path) => System.IO.Directory.Exists(path);

        public static void Move(string sourceDirName, string destDirName) => System.IO.Directory.Move(sourceDirName, destDirName);

        public static DirectoryInfo CreateDirectory(string path) => new DirectoryInfo(System.IO.Directory.CreateDirectory(path));
    }
}
