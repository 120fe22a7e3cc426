/*
 * Runs an OAuth sign-in in a modal browser window on the UI thread, marshalling synchronously from
 * other threads. It returns the redirect URI that was actually reached. OperationCanceledException
 * is thrown if the window closes without success.
 */
using System;
using Telratro.Core.Communication;
using Telratro.Utils;
using Telratro.View;
using Telratro.ViewModel.UiServices;

namespace Telratro.UiServices
{
    internal class OAuthUIHandler : IOAuthUIHandler
    {
        public Uri WaitForRedirect(Uri startUri, Uri finishUri, OAuthUIOptions options = null)
        {
            IDispatcherService dispatcher = ServiceLocator.Instance.GetService<IDispatcherService>();
            if (!dispatcher.CheckAccess())
                return dispatcher.Invoke(() => WaitForRedirect(startUri, finishUri, options));

            // Cookies are cleared before each window opens, so every sign-in starts without a
            // session left by an earlier one.
            OAuthWindow.ClearCookies();
            var w = new OAuthWindow(startUri, finishUri, options);
            if (w.ShowDialog() == true)
                return w.ActualRedirectUri;
            throw new OperationCanceledException();
        }
    }
}
