// Stand-in for Pri.LongPath.File (the package is not served): the members the code calls, handed on
// to System.IO.File.
namespace Pri.LongPath
{
    /// <summary>
    /// Paths reach System.IO.File unchanged, without Pri.LongPath's own handling of paths longer
    /// than the usual Windows limit.
    /// </summary>
    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);

        public static void Delete(string path) => System.IO.File.Delete(path);

        public static string ReadAllText(string path) => System.IO.File.ReadAllText(path);

        public static void Copy(string sourceFileName, string destFileName, bool overwrite = false) =>
            System.IO.File.Copy(sourceFileName, destFileName, overwrite);

        public static void Move(string sourceFileName, string destFileName) => System.IO.File.Move(sourceFileName, destFileName);

        public static System.IO.FileStream OpenRead(string path) => System.IO.File.OpenRead(path);

        public static System.IO.FileStream OpenWrite(string path) => System.IO.File.OpenWrite(path);
    }
}
