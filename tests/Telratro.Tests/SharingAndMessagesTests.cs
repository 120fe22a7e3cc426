/*
 * Tests e-mail sharing, contact search, inviting a friend and the CRM notification end to end
 * through an AppHarness. The constructor seeds the server's data folder with two contacts and one
 * notification, then subscribes to CrmNotificationEventArgs on the process-wide Messenger. The
 * test logs in, shares a synced file, sends an invitation, then waits for the notification to
 * arrive through the messenger and marks it read. Dispose unsubscribes before disposing the
 * harness, because Messenger.Default outlives this instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Telratro.Core.Business;
using Telratro.Core.Data;
using Telratro.Core.Messages;
using Telratro.Utils;
using Xunit;

namespace Telratro.Tests
{
    /// <summary>
    /// Jobs 11 and 12 through the program's joining: e-mail share with contact search, send to a
    /// friend, and the CRM notification that is polled one minute after login.
    /// </summary>
    public class SharingAndMessagesTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();
        /// <summary>
        /// Written by the messenger callback on whatever thread raises the event; the test polls it
        /// until it is no longer null.
        /// </summary>
        private CrmNotificationEventArgs _notification;

        public SharingAndMessagesTests()
        {
            string dataDir = _app.Server.Store.DataDir;
            File.WriteAllText(Path.Combine(dataDir, "contacts.json"), new JArray(
                new JObject { ["email"] = "bob@example.test", ["firstName"] = "Bob", ["lastName"] = "Builder" },
                new JObject { ["email"] = "carol@example.test", ["firstName"] = "Carol", ["lastName"] = "Singer" }).ToString());
            // Notification 42 is the id checked later, both on the server's read list and in the
            // local database.
            File.WriteAllText(Path.Combine(dataDir, "notifications.json"), new JArray(new JObject { ["id"] = 42, ["message"] = "More storage is on offer" }).ToString());
            Messenger.Default.Subscribe<CrmNotificationEventArgs>(OnNotification);
        }

        public void Dispose()
        {
            Messenger.Default.Unsubscribe<CrmNotificationEventArgs>(OnNotification);
            _app.Dispose();
        }

        private void OnNotification(object sender, CrmNotificationEventArgs e)
        {
            _notification = e;
        }

        [Fact]
        public void FilesAreSharedByEmailAFriendIsInvitedAndTheNotificationIsMarkedRead()
        {
            var watch = Stopwatch.StartNew();
            _app.Start("pc1");
            _app.Write("report.txt", "report");
            _app.LoginAndSync();
            var sync = _app.SyncService;

            // An empty query returns both seeded contacts. "bui" matches only the last name
            // "Builder", so the search is a case-insensitive substring match.
            Assert.Equal(2, sync.SearchContacts("").Count);
            var bob = sync.SearchContacts("bui").Single();
            Assert.Equal("bob@example.test", bob.Email);
            // Read from the local sync database so that its Id is the server id the share should
            // record.
            var item = ServiceLocator.Instance.GetService<IDatabaseFactory>().GetSyncDatabase().Items.GetByPath("report.txt");
            sync.ShareByEmail(new[] { bob }, "Report", "Here it is", new[] { item }, false, null, false, true);
            var share = _app.Server.Store.State.Shares.Single();
            Assert.Equal(new[] { item.Id }, share.ItemIds);
            Assert.Equal("bob@example.test", share.Recipients.Single().Email);

            sync.SendToFriend("dave@example.test", "Try it");
            Assert.Equal("dave@example.test", _app.Server.Store.State.SentToFriends.Single().Address);

            // The stopwatch started before Start, and the notification is polled about one minute
            // after login, so 90 seconds leaves a margin.
            while (_notification == null && watch.Elapsed < TimeSpan.FromSeconds(90))
                Thread.Sleep(500);
            Assert.Equal("More storage is on offer", _notification.Notification.Message);
            sync.MarkCrmNotificationAsRead(_notification.Notification);
            var state = _app.Server.Store.StateOf(_app.Server.Store.FindAccount(AppHarness.Email));
            // Marking as read reaches the server asynchronously, so this waits up to 30 seconds
            // before asserting.
            SpinWait.SpinUntil(() => state.ReadNotifications.Contains(42), TimeSpan.FromSeconds(30));
            Assert.Contains(42, state.ReadNotifications);
            // The notification stays in the local CrmNotifications table after it is marked read.
            Assert.NotNull(ServiceLocator.Instance.GetService<IDatabaseFactory>().GetSyncDatabase().CrmNotifications.GetById(42));
        }
    }
}
