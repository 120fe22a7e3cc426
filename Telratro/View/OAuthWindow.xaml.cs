using System;
using System.Runtime.InteropServices;
using System.Windows.Navigation;
using Telratro.Core;
using Telratro.Core.Communication;
using Telratro.UiServices;

namespace Telratro.View
{
    /// <summary>
    /// Interaction logic for OAuthWindow.xaml: shows the sign-in page at the start URI and closes with
    /// true when the browser is sent to the finish URI, which is then in
    /// <see cref="ActualRedirectUri"/> with its query.
    /// </summary>
    public partial class OAuthWindow : AppWindowBase
    {
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        private readonly Uri _finishUri;

        [DllImport("wininet.dll")]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public OAuthWindow(Uri startUri, Uri finishUri, OAuthUIOptions options)
        {
            this.InitializeComponent();
            Title = SoftwareInfo.ProductName;
            _finishUri = finishUri;
            browser.Navigate(startUri);
        }

        public Uri ActualRedirectUri { get; private set; }

        /// <summary>
        /// Ends the browser's session, so that its session cookies are gone.
        /// </summary>
        public static void ClearCookies()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            // The finish URI ends with "?", so only the finish page itself, with its query, matches;
            // the page is reached after any redirects of the provider.
            if (e.Uri != null && e.Uri.AbsoluteUri.StartsWith(_finishUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            {
                ActualRedirectUri = e.Uri;
                DialogResult = true;
            }
        }
    }
}
