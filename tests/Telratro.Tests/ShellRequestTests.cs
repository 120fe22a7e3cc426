/*
 * Sends the shell extension's request types through IpcClient to the running app and checks each
 * answer. The constructor starts device "pc1" with a.txt and a dot file in the sync folder, plus
 * outside.txt in the harness root but outside the sync folder, then logs in and syncs. Tests
 * compare these three locations: synced, ignored, and outside. Send fails the test if no response
 * comes back, so tests that expect a refused request call TrySendRequest directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Data;
using Telratro.Core.Messages;
using Telratro.IPC;
using Telratro.IPC.Messages;
using Telratro.Utils;
using Xunit;

namespace Telratro.Tests
{
    /// <summary>
    /// Job 19, the app's side: the shell extension's requests sent through IpcClient to the program's
    /// joining, logged in against the storage server stand-in.
    /// </summary>
    public class ShellRequestTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();
        private readonly string _outside;

        public ShellRequestTests()
        {
            _app.Start("pc1");
            _app.Write("a.txt", "a");
            _app.Write(".hidden", "dot file");
            // Lies under the harness root but not under SyncFolder, which is why its status is
            // None and its menu offers only adding.
            _outside = Path.Combine(_app.Root, "outside.txt");
            File.WriteAllText(_outside, "outside");
            _app.LoginAndSync();
        }

        public void Dispose()
        {
            _app.Dispose();
        }

        private TResponse Send<TRequest, TResponse>(TRequest request)
        {
            // A false return means the app refused or could not answer; the assertion turns that
            // into a test failure here.
            Assert.True(IpcClient.Instance.TrySendRequest(request, out TResponse response));
            return response;
        }

        private string InSyncFolder(string name) => Path.Combine(_app.SyncFolder, name);

        [Fact]
        public void SettingsNameTheSyncFolderAndTheApp()
        {
            var settings = Send<SettingsRequest, SettingsResponse>(new SettingsRequest());
            Assert.Equal(SoftwareInfo.ProductName, settings.ProductName);
            Assert.Equal(_app.SyncFolder, settings.SyncFolder);
            Assert.Equal(Process.GetCurrentProcess().Id, settings.ProcessId);
            Assert.NotNull(settings.IconPath);
        }

        [Fact]
        public void MenuItemsDependOnWhereTheFilesAre()
        {
            // A synced file offers link and e-mail sharing, and an outside file offers only
            // adding. A selection that mixes the two gets None rather than the union.
            Assert.Equal(AvailableMenuItems.ShowShareLinkButton | AvailableMenuItems.ShowShareByEmailButton,
                Send<AvailableMenuItemsRequest, AvailableMenuItemsResponse>(new AvailableMenuItemsRequest(new[] { InSyncFolder("a.txt") })).AvailableMenuItems);
            Assert.Equal(AvailableMenuItems.ShowAddItemsButton,
                Send<AvailableMenuItemsRequest, AvailableMenuItemsResponse>(new AvailableMenuItemsRequest(new[] { _outside })).AvailableMenuItems);
            Assert.Equal(AvailableMenuItems.None,
                Send<AvailableMenuItemsRequest, AvailableMenuItemsResponse>(new AvailableMenuItemsRequest(new[] { InSyncFolder("a.txt"), _outside })).AvailableMenuItems);

            // A folder shared for writing is no longer offered for links, on another device too.
            Directory.CreateDirectory(InSyncFolder("team"));
            // Waits so the new folder has a database row and server id before it is looked up.
            _app.WaitUntilIdle();
            var team = ServiceLocator.Instance.GetService<IDatabaseFactory>().GetSyncDatabase().Items.GetByPath("team");
            _app.SyncService.ShareByEmail(new[] { new Contact { Email = "bob@example.test" } }, "Team", "", new[] { team }, false, null, true, false);
            // Starting pc2 and logging in again checks that the writable share reaches another
            // device through the server, not only the local state.
            _app.Start("pc2");
            _app.LoginAndSync();
            Assert.Equal(AvailableMenuItems.None,
                Send<AvailableMenuItemsRequest, AvailableMenuItemsResponse>(new AvailableMenuItemsRequest(new[] { InSyncFolder("team") })).AvailableMenuItems);

            // A file that never reached the server, moved into the shared folder, is uploaded there.
            _app.Write("what?.txt", "invalid name");
            _app.WaitUntilIdle();
            _app.Move("what?.txt", "team/what?.txt");
            _app.WaitUntilIdle();
            // The entry is reported under its new path, built with Path.Combine, so the platform
            // separator is used.
            Assert.Contains(_app.SyncService.GetUnsyncedItems(), u => u.RelativePath == Path.Combine("team", "what?.txt"));
        }

        [Fact]
        public void ItemStatusFollowsTheSync()
        {
            // Synced file, ignored dot file and outside file map to UpToDate, Ignored and None.
            Assert.Equal(ShellItemStatus.UpToDate, Send<ItemStatusRequest, ItemStatusResponse>(new ItemStatusRequest(InSyncFolder("a.txt"))).Status);
            Assert.Equal(ShellItemStatus.Ignored, Send<ItemStatusRequest, ItemStatusResponse>(new ItemStatusRequest(InSyncFolder(".hidden"))).Status);
            Assert.Equal(ShellItemStatus.None, Send<ItemStatusRequest, ItemStatusResponse>(new ItemStatusRequest(_outside)).Status);

            // A slow upload is seen while it runs.
            _app.Settings.UploadLimitKbs = 1;
            _app.SyncService.NotifySettingsChanged();
            _app.Write("slow.bin", new string('x', 6000));
            var watch = Stopwatch.StartNew();
            ShellItemStatus status;
            do
            {
                Thread.Sleep(200);
                status = Send<ItemStatusRequest, ItemStatusResponse>(new ItemStatusRequest(InSyncFolder("slow.bin"))).Status;
            }
            while (status != ShellItemStatus.Synchronizing && watch.Elapsed < TimeSpan.FromSeconds(10));
            Assert.Equal(ShellItemStatus.Synchronizing, status);
            _app.WaitUntilIdle();
            Assert.Equal(ShellItemStatus.UpToDate, Send<ItemStatusRequest, ItemStatusResponse>(new ItemStatusRequest(InSyncFolder("slow.bin"))).Status);

            _app.Settings.DisableOverlays = true;
            // With overlays disabled, the app refuses status requests.
            Assert.False(IpcClient.Instance.TrySendRequest(new ItemStatusRequest(InSyncFolder("a.txt")), out ItemStatusResponse _));
            // The setting is restored before logout, so the next refusal comes from the logout
            // alone.
            _app.Settings.DisableOverlays = false;
            _app.SyncService.Logout();
            Assert.False(IpcClient.Instance.TrySendRequest(new ItemStatusRequest(InSyncFolder("a.txt")), out ItemStatusResponse _));
        }

        [Fact]
        public void LinksComeFromTheServerAndAreShown()
        {
            string link = Send<LinkShareRequest, LinkShareResponse>(new LinkShareRequest(new[] { InSyncFolder("a.txt") })).Link;
            Assert.StartsWith(_app.Server.BaseUri, link);
            string accessLink = Send<AccessLinkRequest, AccessLinkResponse>(new AccessLinkRequest(InSyncFolder("a.txt"))).Link;
            Assert.StartsWith(_app.Server.BaseUri, accessLink);
            // Both links are also published as AccessLinkEventArgs for "a.txt", in request order:
            // the share link first, then the access link.
            Assert.Equal(new[] { link, accessLink }, _app.Messages.OfType<AccessLinkEventArgs>().Where(m => m.Name == "a.txt").Select(m => m.Url));
        }

        [Fact]
        public void EmailShareIsHandedToTheScreenWithItsItems()
        {
            Send<EmailShareRequest, EmailShareResponse>(new EmailShareRequest(new[] { InSyncFolder("a.txt"), _outside }));
            // Only the item inside the sync folder is handed on; the outside path is dropped.
            Assert.Equal("a.txt", _app.Messages.OfType<EmailShareRequestEventArgs>().Single().Items.Single().Name);
        }

        [Fact]
        public void AddedItemsAreCopiedAndMediaImportIsPrompted()
        {
            // The outside file is copied into the sync folder with its content unchanged and then
            // uploaded.
            Assert.True(Send<AddItemsRequest, AddItemsResponse>(new AddItemsRequest(new[] { _outside })).Success);
            _app.WaitUntilIdle();
            Assert.Equal("outside", File.ReadAllText(InSyncFolder("outside.txt")));
            Assert.Contains("outside.txt", _app.ServerPaths());

            // The request succeeds at once; the prompt arrives later through the messenger, so the
            // test spins up to 30 seconds.
            Assert.True(Send<ImportMediaRequest, ImportMediaResponse>(new ImportMediaRequest(new[] { _outside })).Success);
            SpinWait.SpinUntil(() => _app.Messages.OfType<ImportMediaPromptEventArgs>().Any(), TimeSpan.FromSeconds(30));
            // The prompt names the root of the source path's drive, not its folder.
            Assert.Equal(Path.GetPathRoot(_outside), _app.Messages.OfType<ImportMediaPromptEventArgs>().Single().SourceRootPath);
        }
    }
}
