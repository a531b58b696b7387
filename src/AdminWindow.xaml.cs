/*
 * Hosts an admin web page in an embedded WebView2 browser for a session whose token the caller
 * passes in. The constructor stores the token and starts setup without awaiting it, so the window
 * appears before the browser is ready. Setup creates a browser environment on a fixed profile
 * folder, places the token in a session cookie for the portal domain, and then navigates. Any
 * setup failure is shown in a message box instead of reaching the caller.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;

namespace FenriLia
{
    public partial class AdminWindow : Window
    {
        /// <summary>
        /// The token becomes the cookie value, so it is assigned before InitializeAsync starts.
        /// </summary>
        private string _sessionToken;

        public AdminWindow(string token)
        {
            InitializeComponent();
            _sessionToken = token;

            // async void: the constructor returns at the first await, and exceptions are caught
            // inside rather than by the caller.
            InitializeAsync();
        }

        private async void InitializeAsync()
        {
            try
            {
                // The folder name is fixed, so the profile's cookies and cache stay on disk and
                // are reused every time an admin window opens.
                string userDataFolder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "LanleFen_Admin_Session");

                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                // webView.CoreWebView2 stays null until this await completes, and the cookie
                // manager below depends on it.
                await webView.EnsureCoreWebView2Async(env);

                // 1. Cookie Yöneticisini Al
                var cookieManager = webView.CoreWebView2.CookieManager;

                // 2. Domain (.portal.example) için bir Cookie Nesnesi Oluştur
                // Name: "session_token"
                // Value: _sessionToken
                // Domain: .portal.example
                // Path: "/" (Sitenin her sayfasında geçerli olsun)
                CoreWebView2Cookie cookie = cookieManager.CreateCookie(
                    "session_token",
                    _sessionToken,
                    ".portal.example",
                    "/");
          
                // 3. Cookie Yöneticisine Cookie'yi Ekle
                cookieManager.AddOrUpdateCookie(cookie);

                // Cookie'nin işlenmesi için 150ms bekleme
                await Task.Delay(150);

                // 4. Panel URL'sine Git
                webView.CoreWebView2.Navigate("https://portal.example/admin.php");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Yönetici paneli yüklenirken bir hata oluştu: " + ex.Message + "\n\nLütfen WebView2 Runtime'ın yüklü olduğundan emin olun.", "Başlatma Hatası", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void btnKapat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DragMove throws unless the left button is down, which is why ButtonState is checked
        /// first.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) this.DragMove();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
