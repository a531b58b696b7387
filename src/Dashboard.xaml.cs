/*
 * Main signed-in window. It shows the user's profile fields and opens the settings, premium,
 * admin, friends and chat windows, passing each the same session token. It keeps at most one chat
 * window and records that window's browser process id once its WebView2 initializes. That id lets
 * the process tree be killed before a new chat opens, on logout and on exit. Logout posts the
 * token to the server, ignores any failure, then reopens the login window and closes this one.
 */
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Diagnostics;
using System.Runtime;

namespace FenriLia
{
    public partial class Dashboard : Window
    {
        private string _sessionToken;
        /// <summary>
        /// The only chat window tracked here; its Closed handler resets this field to null.
        /// </summary>
        private ChatWindow _activeChatWindow;
        /// <summary>
        /// Stays zero until a chat WebView2 finishes initializing, so until then no process matches
        /// in KillWebView2Processes. Closing the chat does not reset it.
        /// </summary>
        private uint _chatBrowserProcessId;

        public Dashboard(string ad, string soyad, string user, string email, string resimUrl , string isPremium, string token, string isAdmin)
        {
            InitializeComponent();
            _sessionToken = token;

            if (btnAdmin != null)
            {
                // Only the exact string "1" shows the button; null or any other value hides it.
                btnAdmin.Visibility = (isAdmin == "1") ? Visibility.Visible : Visibility.Collapsed;
            }
            // Only the exact string "0" means standard membership; null or any other value falls
            // into the premium branch.
            if (isPremium == "0")
            {
                // Abone Değilse: Butonu Göster
                btnAboneOl.Visibility = Visibility.Visible;

                lblPremium.Text = "Standart Üye";
                lblPremium.Foreground = System.Windows.Media.Brushes.IndianRed;
            }
            else
            {
                // Abone Ise: Butonu Gizle
                btnAboneOl.Visibility = Visibility.Collapsed;

                lblPremium.Text = "Premium Üye (Süresiz)";
                lblPremium.Foreground = System.Windows.Media.Brushes.LightGreen;
            }

            lblAdSoyad.Text = ad + " " + soyad;
            lblKullaniciAdi.Text = "@" + user;
            lblEposta.Text = email;

            if (!string.IsNullOrEmpty(resimUrl))
            {
                try
                {
                    BitmapImage resim = new BitmapImage();
                    resim.BeginInit();
                    // A relative or malformed URL throws here, and the empty catch leaves the
                    // default image in place.
                    resim.UriSource = new Uri(resimUrl, UriKind.Absolute);
                    resim.CacheOption = BitmapCacheOption.OnLoad;
                    resim.EndInit();
                    imgFirca.ImageSource = resim;
                }
                catch { }
            }
        }
        private void btnAyarlar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // O 'sessionToken'ı diğer pencereye gönderiyoruz
                SettingsWindow ayarlar = new SettingsWindow(_sessionToken);
                ayarlar.Show();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Ayarlar sayfası açılırken bir hata oluştu: " + ex.Message);
            }
        }
        // Premium Üyelik Sayfasını Açan Fonksiyon
        private void btnAboneOl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PremiumWindow premiumPencere = new PremiumWindow(_sessionToken);
                premiumPencere.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Premium sayfası açılamadı: " + ex.Message);
            }
        }

        private void btnAdmin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AdminWindow adminPanel = new AdminWindow(_sessionToken);
                adminPanel.Show();
             
            }
            catch (Exception ex)
            {
                MessageBox.Show("Yönetici paneli açılırken hata oluştu: " + ex.Message);
            }
        }

        private void btnSohbet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_activeChatWindow != null)
                {
                    // Closing raises the old window's Closed handler, which nulls the field and
                    // runs a collection before the new window is created.
                    _activeChatWindow.Close();
                }

                // At this point the recorded id still belongs to the previous chat browser; it is
                // overwritten only when the new WebView2 initializes.
                KillWebView2Processes();
                CleanUpMemory();

                _activeChatWindow = new ChatWindow(_sessionToken);
                // The ChatWindow constructor awaits before its WebView2 is created, so this
                // handler is attached before the event can fire. If initialization failed,
                // CoreWebView2 is null and the id becomes 0.
                _activeChatWindow.webView.CoreWebView2InitializationCompleted += (s, ev) => _chatBrowserProcessId = (s as Microsoft.Web.WebView2.Wpf.WebView2)?.CoreWebView2?.BrowserProcessId ?? 0;

                // Chat penceresi kapandığında referansı sıfırla
                _activeChatWindow.Closed += (s, ev) =>
                {
                    _activeChatWindow = null;
                    CleanUpMemory();
                };

                _activeChatWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Sohbet açılamadı: " + ex.Message);
            }
        }

        private async void btnCikis_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult onay = MessageBox.Show("Oturumu kapatmak istediğinize emin misiniz?", "Çıkış", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Choosing No returns before anything is torn down.
            if (onay == MessageBoxResult.No) return;

            // Önce aktif Sohbet penceresini düzgünce kapat
            if (_activeChatWindow != null)
            {
                _activeChatWindow.Close();
            }

            KillWebView2Processes();

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The token is sent twice, in the query string and in the form body.
                    string logoutUrl = "https://portal.example/api/cikis_api.php?session_token=" + _sessionToken;
                    var values = new System.Collections.Generic.Dictionary<string, string>
            {
                { "session_token", _sessionToken }
            };
                    // The response status is not checked, and network errors fall into the empty
                    // catch.
                    await client.PostAsync(logoutUrl, new FormUrlEncodedContent(values));
                }
            }
            catch { }
            finally
            {
                // finally runs whether or not the logout request succeeded, so the user always
                // lands back on the login window.
                MainWindow girisEkrani = new MainWindow();
                girisEkrani.Show();
                this.Close();
                CleanUpMemory();
            }
        }

        private void KillWebView2Processes()
        {
            try
            {
                // Processes are filtered by name, then by the recorded id, so WebView2 processes
                // from the admin or friends windows are left alone. Kill(true) also ends the
                // matching process's child processes.
                foreach (var proc in Process.GetProcessesByName("msedgewebview2"))
                {
                    try
                    {
                        if (proc.Id == _chatBrowserProcessId) proc.Kill(true);
                    }
                    catch { }
                }
            }
            catch { }
        }

        private void CleanUpMemory()
        {
            GC.Collect();
            // Blocks the UI thread until pending finalizers have run.
            GC.WaitForPendingFinalizers();
        }

        private void btnKapat_Click(object sender, RoutedEventArgs e)
        {
            KillWebView2Processes();
            // Shutdown ends the application even if other windows are open, so the chat browser is
            // killed first.
            System.Windows.Application.Current.Shutdown();
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) this.DragMove();
        }
        private void btnArkadaslar_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_sessionToken))
            {
                FriendsWindow friendsWin = new FriendsWindow(_sessionToken);
                // As an owned window, the friends window closes and minimizes together with the
                // dashboard.
                friendsWin.Owner = this; // Pencereyi Ana ekrana bağla
                friendsWin.Show();
            }
            else
            {
                MessageBox.Show("Oturum anahtarı bulunamadı (Session Null).");
            }
        }
    }
}
