/*
 * Starts an in-process IpcServer and sends requests through the IpcClient singleton. A handled
 * request must return the handler's typed response to the client. No running server, or a handler
 * that sets a response without marking it handled, must give the client no answer and a null
 * response.
 */
using System;
using Telratro.IPC;
using Telratro.IPC.Messages;
using Xunit;

namespace Telratro.Tests
{
    /// <summary>
    /// Tests that use the user's pipe share this collection. It runs alone: the client's short
    /// timeout is meant for a warm app, not for a machine busy with other tests.
    /// </summary>
    [CollectionDefinition("Ipc", DisableParallelization = true)]
    public class IpcCollection
    {
    }

    /// <summary>
    /// Joining the "Ipc" collection makes these tests run serially with the other users of the
    /// pipe.
    /// </summary>
    [Collection("Ipc")]
    public class IpcTests
    {
        [Fact]
        public void ShellRequestGetsTheAppsConcreteResponse()
        {
            var server = new IpcServer();
            object received = null;
            var stopped = false;
            // The handler keeps the request for inspection, then both sets the response and marks
            // it handled; the other test shows that the response alone is not enough.
            server.RequestReceived += (s, e) =>
            {
                received = e.Request;
                e.Response = new AvailableMenuItemsResponse(AvailableMenuItems.ShowShareLinkButton | AvailableMenuItems.ShowAddItemsButton);
                e.Handled = true;
            };
            server.ListenerStopped += (s, e) => stopped = true;
            server.Start();
            try
            {
                Assert.True(IpcClient.Instance.TrySendRequest(new AvailableMenuItemsRequest(new[] { "/x/a.txt" }), out AvailableMenuItemsResponse response));
                Assert.Equal(new[] { "/x/a.txt" }, Assert.IsType<AvailableMenuItemsRequest>(received).Files);
                Assert.Equal(AvailableMenuItems.ShowShareLinkButton | AvailableMenuItems.ShowAddItemsButton, response.AvailableMenuItems);
                // Flags the handler did not set must stay clear after the round trip.
                Assert.False(response.AvailableMenuItems.HasFlag(AvailableMenuItems.ShowShareByEmailButton));
            }
            finally
            {
                // Stopping in finally frees the pipe even when an assertion fails. ListenerStopped
                // must have fired by the time Stop returns, as the check after it requires.
                server.Stop();
            }
            Assert.True(stopped);
        }

        [Fact]
        public void NoAnswerWithoutAppOrWhenUnhandled()
        {
            // No server is running at this point, so the send fails and the out value stays null.
            Assert.False(IpcClient.Instance.TrySendRequest(new SettingsRequest(), out SettingsResponse response));
            Assert.Null(response);

            var server = new IpcServer();
            // Response is set but Handled is left false, so the client must still get nothing.
            server.RequestReceived += (s, e) => e.Response = new SettingsResponse("P", "/sync", null, 1);
            server.Start();
            try
            {
                Assert.False(IpcClient.Instance.TrySendRequest(new SettingsRequest(), out response));
                Assert.Null(response);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
