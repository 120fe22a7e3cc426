/*
 * Runs the InitSettings program's non-public static Main inside the test process through
 * reflection. The tests check the settings file it writes, its usage text and exit codes, and that
 * a bad argument leaves an existing file as it was. Passwords and keys are passed Base64-encoded
 * and must be stored in a form that DataProtection.Unprotect turns back into the original text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Telratro.Utils.Security;
using Xunit;

namespace Telratro.Tests
{
    public class InitSettingsTests : IDisposable
    {
        /// <summary>
        /// The folder is not created up front, which is why Dispose checks that it exists.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "InitSettingsTests-" + Guid.NewGuid().ToString("N"));

        private static int RunMain(params string[] args)
        {
            var main = Assembly.Load("InitSettings").GetType("InitSettings.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                return (int)main.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping lets Assert.Throws see the program's own exception, such as
                // FormatException, instead of TargetInvocationException.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// UTF-8 is used so the non-ASCII "ä" in the password round-trips.
        /// </summary>
        private static string Base64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        [Fact]
        public void WritesProtectedSettingsFile()
        {
            // Neither _dir nor "conf" exists yet, so the program itself must create the folders
            // for the file.
            var file = Path.Combine(_dir, "conf", "settings.xml");
            var exit = RunMain("/file", file, "/url", "http://127.0.0.1:8080/", "/user", "a@b.example",
                "/pwd", Base64("pässword"), "/key", Base64("my key"), "/dir", Path.Combine(_dir, "sync"));

            Assert.Equal(0, exit);
            var root = XDocument.Load(file).Root;
            Assert.Equal("Settings", root.Name.LocalName);
            Assert.Equal("http://127.0.0.1:8080/", (string)root.Element("ServerUri"));
            Assert.Equal("a@b.example", (string)root.Element("Email"));
            Assert.Equal(Path.Combine(_dir, "sync"), (string)root.Element("SyncFolder"));
            // The stored password must differ from the plain text, and Unprotect must restore it.
            Assert.NotEqual("pässword", (string)root.Element("Password"));
            Assert.Equal("pässword", DataProtection.Unprotect((string)root.Element("Password")));
            Assert.Equal("my key", DataProtection.Unprotect((string)root.Element("EncryptionKey")));
        }

        [Fact]
        public void PrintsUsageWithExitCodes()
        {
            // Console.Out is process-wide, so it is captured here and restored in finally.
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, RunMain("/?"));
                Assert.Contains("Usage: InitSettings", output.ToString());
                // A run without /file, or with /file but no value after it, returns exit code 1.
                Assert.Equal(1, RunMain("/url", "http://127.0.0.1:8080/"));
                Assert.Equal(1, RunMain("/file"));
            }
            finally
            {
                Console.SetOut(previous);
            }
        }

        [Fact]
        public void InvalidBase64LeavesExistingFileUntouched()
        {
            Directory.CreateDirectory(_dir);
            var file = Path.Combine(_dir, "settings.xml");
            File.WriteAllText(file, "<Settings><Email>old@b.example</Email></Settings>");

            // Bad Base64 escapes Main as a FormatException rather than an exit code, and the file
            // must keep its exact earlier text.
            Assert.Throws<FormatException>(() => RunMain("/file", file, "/pwd", "not*base64"));
            Assert.Equal("<Settings><Email>old@b.example</Email></Settings>", File.ReadAllText(file));
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }
    }
}
