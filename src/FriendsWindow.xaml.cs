/*
 * Shows the friends page in a WebView2 control, with the session token as a query parameter, a
 * dark color scheme and a background colour matched to the window. It reuses
 * MainWindow.SharedEnvironment when that is set; otherwise it creates its own environment on a
 * persistent profile folder under local application data. The control becomes visible when a
 * navigation succeeds and is disposed when the window closes. With an empty token, the browser
 * initializes but navigates nowhere.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;

namespace FenriLia
{
    public partial class FriendsWindow : Window
    {
        private string _token;

        public FriendsWindow(string token)
        {
            InitializeComponent();
            _token = token;

            // Olay dinleyicisini ekle
            webViewFriends.NavigationCompleted += webViewFriends_NavigationCompleted;

            // Pencere kapandığında memory leak olmasın diye dispose edelim
            this.Closed += (s, e) =>
            {
                // Releases the browser control and its WebView2 resources when the window closes.
                if (webViewFriends != null) webViewFriends.Dispose();
            };

            // Web sayfasını başlat
            InitializeWebView();
        }

        /// <summary>
        /// async void called from the constructor: errors are caught here, and the constructor does
        /// not wait for completion.
        /// </summary>
        private async void InitializeWebView()
        {
            try
            {
                // A shared environment brings its user data folder, so this page sees the same
                // cookies and storage as other controls created from it.
                if (MainWindow.SharedEnvironment != null)
                {
                    await webViewFriends.EnsureCoreWebView2Async(MainWindow.SharedEnvironment);
                }
                else
                {
                    string sharedUserData = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "FenriLia", "FriendsData");

                    // CreateDirectory builds the nested FenriLia and FriendsData folders in a
                    // single call.
                    if (!Directory.Exists(sharedUserData))
                        Directory.CreateDirectory(sharedUserData);

                    var env = await CoreWebView2Environment.CreateAsync(null, sharedUserData);
                    await webViewFriends.EnsureCoreWebView2Async(env);
                }
                // Ana çerçeve arkaplanına uygun gözükmesi için
                webViewFriends.DefaultBackgroundColor = System.Drawing.Color.FromArgb(26, 27, 38);
                // This is a profile setting, so it also affects other WebView2 controls that use
                // the same profile.
                webViewFriends.CoreWebView2.Profile.PreferredColorScheme = Microsoft.Web.WebView2.Core.CoreWebView2PreferredColorScheme.Dark;

                if (!string.IsNullOrEmpty(_token))
                {
                    string targetUrl = "https://www.portal.example/arkadaslar.php?session_token=" + _token;
                    webViewFriends.CoreWebView2.Navigate(targetUrl);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Arkadaşlar listesi başlatılamadı: " + ex.Message);
            }
        }

        /// <summary>
        /// Only successful navigations change visibility; a failed load leaves the control as it
        /// was.
        /// </summary>
        private void webViewFriends_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                webViewFriends.Visibility = Visibility.Visible;
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pencere sürükleme özelliği
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void btnKapat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
