// Stand-in for Pri.LongPath.Path (the package is not served): the members the code calls, handed on
// to System.IO.Path. Long paths need no special handling under Mono.
namespace Pri.LongPath
{
    public static class Path
    {
        public static string Combine(params string[] paths) => System.IO.Path.Combine(paths);

        public static string GetDirectoryName(string path) => System.IO.Path.GetDirectoryName(path);

        public static string GetFileName(string path) => System.IO.Path.GetFileName(path);

        public static string GetFileNameWithoutExtension(string path) => System.IO.Path.GetFileNameWithoutExtension(path);

        public static string GetExtension(string path) => System.IO.Path.GetExtension(path);

        public static string GetPathRoot(string path) => System.IO.Path.GetPathRoot(path);

        public static string ChangeExtension(string path, string extension) => System.IO.Path.ChangeExtension(path, extension);

        public static string GetTempFileName() => System.IO.Path.GetTempFileName();
    }
}
