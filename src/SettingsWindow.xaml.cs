/*
 * Hosts the profile settings page for a session token in a WebView2 control. It follows the same
 * startup path as the premium window. The constructor stores the token, hooks disposal on close
 * and starts asynchronous initialization. Initialization uses MainWindow.SharedEnvironment if it
 * exists, or else creates an environment in a SettingsData folder under local application data. It
 * then disables password saving and autofill, prefers a dark color scheme, and navigates only when
 * a token is present.
 */
using System;
using System.IO; // Path, Directory sınıfları için
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core; // CoreWebView2Environment ve NavigationCompleted için

namespace FenriLia
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Read only by InitializeWebView; null or empty means no navigation happens.
        /// </summary>
        private string _token;

        public SettingsWindow(string token)
        {
            InitializeComponent();
            _token = token;

            // --- HAFIZA TEMİZLİĞİ (Kapanınca RAM boşalsın) ---
            this.Closed += (s, e) =>
            {
                if (webViewAyarlar != null) webViewAyarlar.Dispose();
            };

            // Fire-and-forget async call; the window can show before the browser is ready.
            InitializeWebView();
        }

        private async void InitializeWebView()
        {
            try
            {
                // --- HIZLI AÇILIŞ & SHARED ENVIRONMENT KONTROLÜ ---
                if (MainWindow.SharedEnvironment != null)
                {
                    // Zaten açık bir yer varsa oraya bağlan (Hızlı)
                    await webViewAyarlar.EnsureCoreWebView2Async(MainWindow.SharedEnvironment);
                }
                else
                {
                    // Yoksa yeni oluştur (AppData konumunda)
                    string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string userDataFolder = Path.Combine(localAppData, "FenriLia", "SettingsData");
                    // The user data folder is created up front, so the environment always has an
                    // existing directory to use.
                    if (!Directory.Exists(userDataFolder)) Directory.CreateDirectory(userDataFolder);

                    var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
                    await webViewAyarlar.EnsureCoreWebView2Async(env);
                }

                // --- AYARLAR ---

                // 1. Parola kaydetme ve otomatik doldurma kapalı
                // (Bu, WebView2'nin kendi hafızasıdır, sistemle karışmaz)
                webViewAyarlar.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
                // These settings apply to CoreWebView2, which exists only after
                // EnsureCoreWebView2Async completes; setting them before that would throw.
                webViewAyarlar.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;

                // 2. Koyu Tema
                webViewAyarlar.CoreWebView2.Profile.PreferredColorScheme = CoreWebView2PreferredColorScheme.Dark;

                // --- NAVİGASYON ---
                if (!string.IsNullOrEmpty(_token))
                {
                    string url = $"https://www.launcher-portal.example/profil.php?session_token={_token}";
                    webViewAyarlar.CoreWebView2.Navigate(url);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from initialization and navigation and reports them in a
                // message box instead of crashing.
                MessageBox.Show($"Ayarlar yüklenirken hata: {ex.Message}");
            }
        }
        // --- BEYAZ EKRANI ÖNLEYİCİ ---
        private void webViewAyarlar_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Failed navigations leave visibility as it already was.
            if (e.IsSuccess)
            {
                // Sayfa yüklendiğinde görünür yap
                webViewAyarlar.Visibility = Visibility.Visible;
            }
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a drag, because DragMove requires it to be held down.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void btnKapat_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Closed, which disposes the browser control.
            this.Close();
        }
    }
}
