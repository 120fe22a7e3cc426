/*
 * Each test starts the app through the harness under a device name, logs in and checks the saved
 * settings, the prompts recorded, and the exceptions for a wrong password, a payment default and
 * an unlinked device. Calling Start again with the same name reruns the app on what that device
 * saved, so a login from saved settings can be checked. Two device names sharing one account
 * exercise the initial sync both ways.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Exceptions;
using Telratro.Core.Messages;
using Xunit;

// The program's services are process-wide (ServiceLocator, Messenger, XDG_CONFIG_HOME, the IPC pipe).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telratro.Tests
{
    /// <summary>
    /// Jobs 4, 5 and 7 through the program's joining: log in, first install on a machine, the
    /// initial full sync both ways.
    /// </summary>
    public class LoginAndInitialSyncTests : IDisposable
    {
        /// <summary>
        /// A new harness for every test, released in Dispose.
        /// </summary>
        private readonly AppHarness _app = new AppHarness();

        public void Dispose()
        {
            _app.Dispose();
        }

        [Fact]
        public void FirstLoginWithTheAutomaticKeySavesTheSettingsAndCreatesTheDatabase()
        {
            _app.Start("pc1");
            _app.Login();

            Assert.True(_app.SyncService.IsLoggedIn);
            // A first login records exactly two prompts; the rerun below must add none, so the
            // count stays at two.
            Assert.Equal(2, _app.Prompts.Count);
            Assert.True(Directory.Exists(_app.SyncFolder));
            // The database file is named after the account's email with an ".sdf" extension.
            Assert.True(File.Exists(Path.Combine(SoftwareInfo.AppDataPath, AppHarness.Email + ".sdf")));
            var file = XDocument.Load(Path.Combine(SoftwareInfo.AppDataPath, "settings.xml")).Root;
            Assert.Equal(AppHarness.Email, file.Element("Email").Value);
            Assert.Equal(_app.SyncFolder, file.Element("SyncFolder").Value);
            // The password in the settings file must not be the plain one, while Settings.Password
            // still reads back as plain text after the rerun.
            Assert.NotEqual(AppHarness.Password, file.Element("Password").Value);

            // A new run logs in from the saved settings and asks nothing.
            _app.Start("pc1");
            Assert.Equal(AppHarness.Password, _app.Settings.Password);
            _app.Login(_app.Settings.Password);
            Assert.True(_app.SyncService.IsLoggedIn);
            Assert.Equal(2, _app.Prompts.Count);
        }

        [Fact]
        public void AnOwnPassphraseIsAskedOnAnotherMachineAndAWrongOneIsRefused()
        {
            // Choosing a manual key with no passphrase leaves the login unfinished, and the last
            // prompt is the message that a manual key is mandatory.
            _app.SecurityAnswer = SecurityType.Manual;
            _app.Start("pc1");
            _app.Login();
            Assert.False(_app.SyncService.IsLoggedIn);
            Assert.Equal(Localization.LocalizedStrings.ManualKeyIsMandatory, _app.Prompts.Last());

            _app.PassPhraseAnswer = "my own phrase";
            _app.Start("pc1");
            _app.Login();
            Assert.True(_app.SyncService.IsLoggedIn);
            Assert.Equal("my own phrase", _app.Settings.EncryptionKey);

            // On a second device the passphrase is asked for. The first queued answer is wrong and
            // refused, and the second succeeds.
            _app.KeyAnswers.Enqueue("wrong phrase");
            _app.KeyAnswers.Enqueue("my own phrase");
            _app.Start("pc2");
            _app.Login();
            Assert.True(_app.SyncService.IsLoggedIn);
            // The boolean entries in Prompts record each key check in order: false for the wrong
            // phrase, then true.
            Assert.Equal(new[] { false, true }, _app.Prompts.OfType<bool>());
            Assert.Equal("my own phrase", _app.Settings.EncryptionKey);
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithTheAttemptsLeft()
        {
            _app.Start("pc1");
            // One wrong password reports attempt 1 of 5 and asks nothing, so Prompts stays empty.
            var ex = Assert.Throws<AuthenticationException>(() => _app.Login("not it"));
            Assert.Equal(1, ex.LoginAttempts);
            Assert.Equal(5, ex.MaxLoginAttempts);
            Assert.False(_app.SyncService.IsLoggedIn);
            Assert.Empty(_app.Prompts);
        }

        [Fact]
        public void APaymentDefaultRefusesTheLogin()
        {
            // A separate harness whose server options demand payment; the using block disposes it,
            // since _app is not used here.
            using (var app = new AppHarness(new JObject { ["paymentRequired"] = true }))
            {
                app.Start("pc1");
                Assert.Throws<PaymentDefaultException>(() => app.Login());
                Assert.False(app.SyncService.IsLoggedIn);
            }
        }

        [Fact]
        public void UnlinkingTheDeviceForgetsItsCredentialsAndTheServerRefusesIt()
        {
            _app.Start("pc1");
            _app.Login();
            _app.SyncService.UnlinkDevice();

            Assert.False(_app.SyncService.IsLoggedIn);
            // A call already under way (long-poll, storage polling) is refused next and logs out again.
            Assert.Contains(LogoutCause.AccountUnlinked, _app.Messages.OfType<LoggedOutEventArgs>().Select(m => m.Cause));
            // Unlinking clears the password and the sync folder but keeps the email.
            Assert.Null(_app.Settings.Password);
            Assert.Null(_app.Settings.SyncFolder);
            Assert.Equal(AppHarness.Email, _app.Settings.Email);
            // A later login from the unlinked device is refused with DeviceDissociatedException.
            Assert.Throws<DeviceDissociatedException>(() => _app.Login());
        }

        [Fact]
        public void TheInitialSyncGoesBothWaysAndASecondLoginTransfersNothing()
        {
            // A fixed UTC time written onto local.txt must arrive unchanged as the file's write
            // time on pc2.
            var date = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            _app.Start("pc1");
            // pc1 uploads two files, pc2 adds a photo and downloads pc1's files, then pc1
            // downloads the photo. Each round must have transferred something and nothing twice.
            _app.Write("local.txt", "from pc1", date);
            _app.Write(Path.Combine("docs", "a.txt"), "doc");
            _app.LoginAndSync();
            AssertNothingTransferredTwice();
            _app.Start("pc2");
            _app.Write(Path.Combine("photos", "p.jpg"), "from pc2");
            _app.LoginAndSync();
            AssertNothingTransferredTwice();
            _app.Start("pc1");
            _app.LoginAndSync();
            AssertNothingTransferredTwice();

            string pc1 = Path.Combine(_app.Root, "pc1-sync"), pc2 = Path.Combine(_app.Root, "pc2-sync");
            // Cutting off the folder prefix makes the two lists comparable; each path keeps its
            // leading separator, hence "/photos" below.
            var files = Directory.GetFiles(pc1, "*", SearchOption.AllDirectories).Select(f => f.Substring(pc1.Length)).OrderBy(f => f).ToList();
            Assert.Equal(files, Directory.GetFiles(pc2, "*", SearchOption.AllDirectories).Select(f => f.Substring(pc2.Length)).OrderBy(f => f));
            Assert.Contains(Path.Combine("/photos", "p.jpg"), files);
            Assert.Equal("from pc1", File.ReadAllText(Path.Combine(pc2, "local.txt")));
            Assert.Equal(date, File.GetLastWriteTimeUtc(Path.Combine(pc2, "local.txt")));

            _app.Start("pc2");
            _app.LoginAndSync();
            // Once both devices hold everything, a further run on pc2 records no operations at
            // all.
            Assert.Empty(_app.Operations);
        }

        private void AssertNothingTransferredTwice()
        {
            // A null DirectoryName marks a root item and becomes empty, so Path.Combine("",
            // "local.txt") gives plain "local.txt", while "docs" and "a.txt" give "docs/a.txt".
            var paths = _app.Operations.Select(o => Path.Combine(o.DirectoryName ?? "", o.Name)).ToList();
            Assert.NotEmpty(paths);
            // The count is unchanged by Distinct only when no path appears twice.
            Assert.Equal(paths.Distinct().Count(), paths.Count);
        }
    }
}
