/*
 * Shows a WebView2 page for the given session token, keeping the browser hidden until a navigation
 * succeeds. The constructor stores the token and hooks navigation and close events. It then starts
 * initialization without awaiting it. Initialization reuses MainWindow.SharedEnvironment when it
 * is set; otherwise it creates an environment in a per-window folder under local application data.
 * Dragging the border moves the window, and the close button closes it, which disposes the
 * browser.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;

namespace FenriLia
{
    public partial class PremiumWindow : Window
    {
        /// <summary>
        /// Set once in the constructor; the page is only requested when this is non-empty.
        /// </summary>
        private string _sessionToken;

        public PremiumWindow(string token)
        {
            InitializeComponent();
            _sessionToken = token;

            // Attached before InitializeWebView runs, so the handler is already in place when
            // Navigate is called.
            webViewPremium.NavigationCompleted += webViewPremium_NavigationCompleted;

            this.Closed += (s, e) =>
            {
                // Releases the browser control when the window closes.
                if (webViewPremium != null) webViewPremium.Dispose();
            };

            // This is async void, so the constructor returns before the browser exists; errors
            // reach the user only through the catch below.
            InitializeWebView();
        }

        private async void InitializeWebView()
        {
            try
            {
                if (MainWindow.SharedEnvironment != null)
                {
                    await webViewPremium.EnsureCoreWebView2Async(MainWindow.SharedEnvironment);
                }
                else
                {
                    string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string userDataFolder = Path.Combine(localAppData, "FenriLia", "PremiumData");
                    if (!Directory.Exists(userDataFolder)) Directory.CreateDirectory(userDataFolder);

                    var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
                    await webViewPremium.EnsureCoreWebView2Async(env);
                }

                // Hidden after the core is ready and before navigating; only a successful
                // NavigationCompleted shows it again, so a failed load or an empty token leaves it
                // hidden.
                webViewPremium.Visibility = Visibility.Hidden;

                webViewPremium.CoreWebView2.Profile.PreferredColorScheme = CoreWebView2PreferredColorScheme.Light;
                webViewPremium.DefaultBackgroundColor = System.Drawing.Color.White;

                if (!string.IsNullOrEmpty(_sessionToken))
                {
                    string url = $"https://www.launcher-portal.example/premium.php?session_token={_sessionToken}";
                    webViewPremium.CoreWebView2.Navigate(url);
                }
            }
            catch (Exception ex)
            {
                // Any failure in environment creation or navigation ends here, and the window
                // stays open.
                MessageBox.Show($"Ödeme paneli başlatılamadı: {ex.Message}");
            }
        }

        private void webViewPremium_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                webViewPremium.Visibility = Visibility.Visible;
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must be called while the left button is pressed.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void btnKapat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
