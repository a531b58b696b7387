/*
 * Opens the chat web app in a WebView2 control that is authenticated by the session token, sent
 * both as a cookie and in the query string. Each window gets a fresh, randomly named profile
 * folder, so no cookies or cache carry over between chat windows. Permission requests are granted
 * automatically only for HTTPS pages on the one chat host. On close, the profile's browsing data
 * is cleared on a best-effort basis.
 */
using System.Net.Http;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace FenriLia
{
    public partial class ChatWindow : Window
    {
        private string _token;

        public ChatWindow(string token)
        {
            InitializeComponent();
            _token = token;
            InitializeAsync();
        }

        private async void InitializeAsync()
        {
            try
            {
                // A new GUID per window means two chat windows never share a profile folder; the
                // folder itself is not deleted here.
                string userDataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BW_Chat_Session_" + System.Guid.NewGuid().ToString());
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                await webView.EnsureCoreWebView2Async(env);

                // Sohbet sitesinden gelen izin isteklerine (Mikrofon, Kamera vb.) otomatik olarak izin ver
                webView.CoreWebView2.PermissionRequested += (s, args) =>
                {
                    // TryCreate rejects malformed URIs. The scheme must be HTTPS and the host must
                    // match exactly, ignoring case, so an http origin or another subdomain leaves
                    // args.State unchanged.
                    if (System.Uri.TryCreate(args.Uri, System.UriKind.Absolute, out var origin) &&
                        origin.Scheme == System.Uri.UriSchemeHttps &&
                        string.Equals(origin.Host, "www.portal.example", System.StringComparison.OrdinalIgnoreCase))
                    {
                        args.State = CoreWebView2PermissionState.Allow;
                    }
                };

                // 1. Cookie Yöneticisini Al ve oturum anahtarını çerez olarak ekle
                var cookieManager = webView.CoreWebView2.CookieManager;
                CoreWebView2Cookie cookie = cookieManager.CreateCookie(
                    "session_token",
                    _token,
                    "www.portal.example",
                    "/");
                cookieManager.AddOrUpdateCookie(cookie);

                string targetUrl = "https://www.portal.example/chatapp/?token=" + _token;
                // Navigation follows AddOrUpdateCookie immediately, with no delay like the one in
                // AdminWindow.
                webView.CoreWebView2.Navigate(targetUrl);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Sohbet motoru başlatılamadı: " + ex.Message);
            }
        }

        // Pencere kapanırken çerezleri ve önbelleği temizle
        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing can happen before initialization has finished, while CoreWebView2 is still
            // null.
            if (webView != null && webView.CoreWebView2 != null)
            {
                try
                {
                    // async void handler: the window does not wait for this, so closing continues
                    // while clearing runs, and any error is swallowed.
                    await webView.CoreWebView2.Profile.ClearBrowsingDataAsync();
                }
                catch { }
            }
        }
    }
}
