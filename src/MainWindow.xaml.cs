/*
 * Signs a user in by posting the entered username and password to a remote login endpoint and,
 * when the JSON reply reports success, opening Dashboard with the returned profile fields and
 * closing this window. At construction the window also starts building a shared WebView2
 * environment in the background and does not wait for it. That environment is published through a
 * static property, so it stays null until creation finishes and also if creation throws. Any
 * failed request comes back as null, which the click handler reports as a connection problem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace FenriLia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Other windows can read this, but it is null if read before PreInitializeWebView
        /// completes or after creation failed.
        /// </summary>
        public static CoreWebView2Environment SharedEnvironment { get; private set; }

        public MainWindow()
        {
            InitializeComponent();

            // WebView2 Yüklü mü kontrolü
            try
            {
                CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch
            {
            }

            // Arka planda WebView hazırlığına başlıyorum
            _ = PreInitializeWebView();
        }

        /// <summary>
        /// Browser data goes under the local application data folder, so every WebView using
        /// SharedEnvironment shares one profile of cookies and cache. Passing null as the first
        /// argument selects the installed WebView2 runtime. Any exception is swallowed, which
        /// leaves SharedEnvironment null.
        /// </summary>
        private async Task PreInitializeWebView()
        {
            try
            {
                string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenriLia", "BrowserData");
                if (!Directory.Exists(userDataFolder)) Directory.CreateDirectory(userDataFolder);

                SharedEnvironment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
            }
            catch (Exception) { }
        }

        private async void btnGiris_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtUser.Text) || string.IsNullOrWhiteSpace(txtPass.Password))
            {
                MessageBox.Show("Lütfen kullanıcı adı ve şifre giriniz.", "Uyarı");
                return;
            }

            // The button is disabled so a second click cannot start a parallel login. It is
            // re-enabled at the end on every path past validation; the early return never disabled
            // it.
            btnGiris.IsEnabled = false;

            var postData = new Dictionary<string, string>
            {
                { "username", txtUser.Text },
                { "password", txtPass.Password }
            };

            string jsonResponse = await SendApiRequest(postData);

            if (!string.IsNullOrEmpty(jsonResponse))
            {
                try
                {
                    // An object reply parses to a JObject, so the dynamic lookups below read JSON
                    // properties. A missing property gives null, and the null-conditional chains
                    // turn that into the defaults.
                    dynamic resultObject = JsonConvert.DeserializeObject(jsonResponse);

                    if (resultObject != null && resultObject.status?.ToString() == "success")
                    {
                        string firstName = resultObject.data?.first_name?.ToString() ?? "";
                        string lastName = resultObject.data?.last_name?.ToString() ?? "";
                        string username = resultObject.data?.username?.ToString() ?? "";
                        string email = resultObject.data?.email?.ToString() ?? "";
                        string sessionToken = resultObject.data?.session_token?.ToString() ?? "";
                        // Absent premium and admin flags become the string "0" rather than an
                        // empty string.
                        string premium = resultObject.data?.is_premium?.ToString() ?? "0";

                        string admin = resultObject.data?.is_admin?.ToString() ?? "0";
                        // The reply's relative picture path is appended to a fixed base address;
                        // with no path, Dashboard gets the bare base address.
                        string profilePicPath = "https://www.gameportal.example/" + (resultObject.data?.profile_picture_path?.ToString() ?? "");

                        Dashboard dash = new Dashboard(firstName, lastName, username, email, profilePicPath, premium, sessionToken, admin);
                        dash.Show();
                        this.Close();
                    }
                    else
                    {
                        // For a parsed reply whose status is not "success", the server's own
                        // message is shown if present.
                        MessageBox.Show(resultObject?.message?.ToString() ?? "Hatalı kullanıcı adı veya şifre.");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Giriş işlemi sırasında bir hata oluştu: " + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("Sunucuya bağlanılamadı. Lütfen internetinizi kontrol edin.");
            }

            btnGiris.IsEnabled = true;
        }

        /// <summary>
        /// Sends the fields form-urlencoded and returns the raw body only for a 2xx status. A
        /// non-success status or any exception returns null instead.
        /// </summary>
        private async Task<string> SendApiRequest(Dictionary<string, string> postData)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    using (var content = new FormUrlEncodedContent(postData))
                    {
                        HttpResponseMessage response = await client.PostAsync("https://www.gameportal.example/api/login.php", content);
                        if (response.IsSuccessStatusCode)
                        {
                            return await response.Content.ReadAsStringAsync();
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        private void Kapat_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not only this window.
            Application.Current.Shutdown();
        }
    }
}
