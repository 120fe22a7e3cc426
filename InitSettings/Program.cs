/*
 * Builds a settings XML file from command-line switches and writes it to the path given by /file.
 * Main reads each switch through GetCommandLineParam and adds one element under a Settings root
 * for each switch that is present. Password and key values go through Base64Decode and then
 * DataProtection.Protect before they are stored. The parent directory is created if needed, and
 * the file is replaced with indented XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telratro.Utils.Security;
using System.Xml;
using System.Xml.Linq;
using Pri.LongPath;

namespace InitSettings
{
    class Program
    {
        static int Main(string[] args)
        {
            // The match is exact, so only the literal "/?" shows help. That path exits with 0,
            // while a missing /file exits with 1.
            if (args.Contains("/?"))
            {
                PrintUsage();
                return 0;
            }

            string file = GetCommandLineParam(args, "/file");
            if (string.IsNullOrEmpty(file))
            {
                PrintUsage();
                return 1;
            }

            string url = GetCommandLineParam(args, "/url");
            string userName = GetCommandLineParam(args, "/user");
            string password = GetCommandLineParam(args, "/pwd");
            string key = GetCommandLineParam(args, "/key");
            string dir = GetCommandLineParam(args, "/dir");

            var elements = new List<XElement>();

            if (url != null)
            {
                elements.Add(new XElement("ServerUri", url));
            }
            if (userName != null)
            {
                elements.Add(new XElement("Email", userName));
            }
            if (password != null)
            {
                // A value that is not valid base64 makes Convert.FromBase64String throw before the
                // file is opened, so the existing file is left untouched.
                elements.Add(new XElement("Password", DataProtection.Protect(Base64Decode(password))));
            }
            if (key != null)
            {
                elements.Add(new XElement("EncryptionKey", DataProtection.Protect(Base64Decode(key))));
            }
            if (dir != null)
            {
                elements.Add(new XElement("SyncFolder", dir));
            }
            XDocument xDocument = new XDocument(new XElement("Settings", elements));

            var directoryName = Path.GetDirectoryName(file);
            // A bare file name such as "settings.xml" gives an empty directory name, so no
            // directory is created.
            if (!string.IsNullOrEmpty(directoryName)) Directory.CreateDirectory(directoryName);

            var settings = new XmlWriterSettings { Indent = true };
            using (var fileStream = File.OpenWrite(file))
            {
                // OpenWrite keeps the old contents, so truncating stops a shorter document from
                // leaving stale trailing bytes.
                fileStream.SetLength(0);
                using (var w = XmlWriter.Create(fileStream, settings))
                {
                    xDocument.Save(w);
                }
            }

            return 0;
        }

        private static string Base64Decode(string s)
        {
            if (s == null) return null;
            var bytes = Convert.FromBase64String(s);
            // The decoded bytes are read as UTF-8 text.
            return Encoding.UTF8.GetString(bytes);
        }

        static string GetCommandLineParam(string[] args, string name, bool ignoreCase = true)
        {
            StringComparison comparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
            for (int i = 0; i < args.Length; i++)
            {
                // The first match wins, and a switch given as the last argument has no value and
                // counts as absent. For example, "/file" alone returns null. Matching ignores case
                // by default, so "/FILE" also matches.
                if (string.Equals(args[i], name, comparison) && i + 1 < args.Length)
                    return args[i + 1];
            }
            return null;
        }

        static void PrintUsage()
        {
            Console.WriteLine("Usage: InitSettings /file filename [options]");
            Console.WriteLine("Options:");
            Console.WriteLine("  /url url           : Server URL (e.g. https://www.storage-portal.example/home/");
            Console.WriteLine("  /user userName     : User name");
            Console.WriteLine("  /pwd password      : Password (base64 encoded)");
            Console.WriteLine("  /key encryptionKey : Custom encryption key (base64 encoded)");
            Console.WriteLine("  /dir syncDir       : Sync directory");
        }
    }
}
