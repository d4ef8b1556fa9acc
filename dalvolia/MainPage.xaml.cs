/*
 * Builds the app's full-screen hybrid web view and serves as the native end of its message bridge.
 * The constructor ensures a device token and site URL are stored. When online, it loads the site
 * with an AES-encrypted JSON token in the query string. Messages from the page are JSON objects
 * with Command and Content, routed to share, biometric login, card payment, brightness and loading
 * handlers. Biometric results go back by calling invokeJavaScriptAction in the page.
 * BrightnessSwitch, Brightness, UseLinepay and UseWebUrl are public because App reads and resets
 * them across sleep and resume.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dalvolia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Replaced on every MainPageInitial call; the back button, WebRedirect and OpenBiometrics
        /// all act on whichever web view is current.
        /// </summary>
        public Controls.HybridWebView WebViewApp;
        /// <summary>
        /// System brightness saved when full brightness is forced, and written back when brightness
        /// is switched off again.
        /// </summary>
        public float Brightness;
        /// <summary>
        /// Set when a "line" URL is handed to another app; App reads it in OnSleep to reload the
        /// return page on resume.
        /// </summary>
        public bool UseLinepay;
        public string BrightnessSwitch = "off";
        /// <summary>
        /// Base site URL chosen by GetMainPageUrl; App uses it for the resume return URL and for
        /// accepting app links.
        /// </summary>
        public string UseWebUrl = "";
        public MainPage()
        {
            InitializeComponent();

            InitializeSettings();

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    if (Models.PelvirexAPI.AppMode.Equals("F"))
                    {
                        // Not awaited, so the URL loaded just below still comes from the
                        // previously stored setting; a fetched URL takes effect the next time
                        // GetMainPageUrl runs.
                        Task.Run(async () => { await RefreshAppWebUrl(); });
                    }

                    Content = MainPageInitial(GetMainPageUrl());
                }
                else
                {
                    // With no connection Content is not set, so the page stays blank until
                    // Connectivity_ConnectivityChanged loads it when the connection comes back.
                    DisplayAlert("", "無網路連線，請檢查網路連線狀態。", "確定");
                }
            }
            catch
            {
                DisplayAlert("", "系統暫時發生異常，請重新執行。", "確定");
            }
        }

        #region 系統內建事件
        protected override bool OnBackButtonPressed()
        {
            if (WebViewApp != null && WebViewApp.CanGoBack)
            {
                WebViewApp.GoBack();
            }
            else
            {
                // At the start of the web history a confirmation dialog is shown; returning true
                // in every case stops the platform from handling the back press itself.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("離開應用程式", "是否確定離開？", "確定", "取消"))
                    {
                        try
                        {
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                        catch { }
                    }
                });
            }
            return true;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Each regained connection rebuilds the web view from the start URL, discarding
            // whatever page was open before.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                Content = MainPageInitial(GetMainPageUrl());
            }
        }
        #endregion

        #region 應用軟體設定初始化
        private void InitializeSettings()
        {
            if (string.IsNullOrEmpty(Models.Settings.APP_TOKEN))
            {
                // Generated once as an upper-case GUID without dashes (32 hex characters) and kept
                // as the device ID sent in the URL token.
                Models.Settings.APP_TOKEN = Guid.NewGuid().ToString().Replace("-", "").ToUpper();
            }

            if (string.IsNullOrEmpty(Models.Settings.APP_WEB_URL))
            {
                Models.Settings.APP_WEB_URL = Models.PelvirexAPI.DefaultWebUrl;
            }
        }

        private async Task<string> RefreshAppWebUrl()
        {
            Models.AppClass appClass = new Models.AppClass();
            // An empty or null result leaves the stored URL unchanged.
            string webUrl = await appClass.AsyncGetAppWebUrl();
            if (!string.IsNullOrEmpty(webUrl))
            {
                Models.Settings.APP_WEB_URL = webUrl;
            }
            return string.Empty;
        }

        private string GetMainPageUrl()
        {
            // In mode "F" the stored URL is used, or the default when it is empty; every other
            // mode uses the test URL.
            UseWebUrl = Models.PelvirexAPI.AppMode.Equals("F") ? (!string.IsNullOrEmpty(Models.Settings.APP_WEB_URL) ? Models.Settings.APP_WEB_URL : Models.PelvirexAPI.DefaultWebUrl) : Models.PelvirexAPI.TestWebUrl;

            var url = UseWebUrl;
            List<string> args = new List<string>();

            var webUrlToken = new Models.clsWebUrlToken()
            {
                Source = Models.PelvirexAPI.AppName,
                DeviceID = Models.Settings.APP_TOKEN,
                FCMToken = Models.Settings.FCM_TOKEN,
                Version = Models.PelvirexAPI.AppVersion
            };

            var apiKey = Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiKey);
            var apiIV = Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiIV);

            // The token JSON holds source, device ID, push token and version; it is AES-256
            // encrypted with the decoded key and IV, then URL-encoded.
            args.Add("?token=" + HttpUtility.UrlEncode(Models.PelvirexAPI.EncryptAES256_STD(JsonConvert.SerializeObject(webUrlToken), apiKey, apiIV)));

            // Entries are appended verbatim, so the single token entry gives base +
            // "?token=<encoded>"; any later entry would need its own "&".
            foreach (var value in args)
            {
                url += value;
            }
            return url;
        }
        #endregion

        #region 主要功能
        public StackLayout MainPageInitial(string url)
        {
            WebViewApp = new Controls.HybridWebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Uri = url,
            };

            // Bridge messages arrive as raw strings and go straight to HybridWebViewMethod.
            WebViewApp.RegisterAction(data =>
            {
                HybridWebViewMethod(data);
            });

            WebViewApp.Navigating += (s, e) =>
            {
                // Links carrying "&RETEXVIEWMODE=OU", plus mailto, tel and line links, go to the
                // system launcher and are cancelled here; the "&" means the marker is missed when
                // it is the first query parameter.
                if (e.Url.IndexOf("&RETEXVIEWMODE=OU") >= 0 || e.Url.StartsWith("mailto") || e.Url.StartsWith("tel") || e.Url.StartsWith("line"))
                {
                    try
                    {
                        if (e.Url.StartsWith("line"))
                        {
                            // Flagged before launching so App.OnSleep, if the app then goes to
                            // background, records that a return reload is due.
                            UseLinepay = true;
                        }
                        Launcher.OpenAsync(e.Url);
                    }
                    catch (Exception) { }
                    e.Cancel = true;
                }
            };

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    WebViewApp
                }
            };
        }

        public void WebRedirect(string Url)
        {
            // Acts on the current WebViewApp, which is null until MainPageInitial has run.
            WebViewApp.Source = Url;
        }

        public void HybridWebViewMethod(string data)
        {
            try
            {
                // Expected shape: {"Command":"brightness","Content":"on"}. Commands match
                // case-insensitively and unknown ones are ignored. Content is cast to string, so a
                // non-string Content, malformed JSON or a null Command ends in the empty catch.
                var WebViewData = JsonConvert.DeserializeObject<Models.clsWebViewData>(data);
                var cmd = WebViewData.Command.ToLower();
                if (cmd.Equals("share"))
                {
                    OpenShare((string)WebViewData.Content);
                }
                else if (cmd.Equals("biometrics"))
                {
                    OpenBiometrics();
                }
                else if (cmd.Equals("pay"))
                {
                    OpenCreditCard((string)WebViewData.Content);
                }
                else if (cmd.Equals("brightness"))
                {
                    OpenBrightness((string)WebViewData.Content);
                }
                else if (cmd.Equals("loading"))
                {
                    OpenLoading((string)WebViewData.Content);
                }
            }
            catch (Exception) { }
        }

        public void OpenShare(string content)
        {
            try
            {
                // Content is itself a JSON string with Type ("text" or "uri", any case), Title,
                // and Text or Uri; other types do nothing.
                var share = JsonConvert.DeserializeObject<Models.clsShareCode>(content);
                if (share.Type.ToLower().Equals("text"))
                {
                    Share.RequestAsync(new ShareTextRequest { Title = share.Title, Text = share.Text });
                }
                else if (share.Type.ToLower().Equals("uri"))
                {
                    Share.RequestAsync(new ShareTextRequest { Title = share.Title, Uri = share.Uri });
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// async void, so callers do not wait; every error stays inside this try.
        /// </summary>
        public async void OpenBiometrics()
        {
            try
            {
                Models.clsWebViewData WebViewData = new Models.clsWebViewData
                {
                    Command = "biometrics"
                };

                Models.clsBiometrics Biometrics = new Models.clsBiometrics();

                // Result codes sent back: "00" authenticated, "01" an unsuccessful attempt, "11"
                // no usable biometric sensor.
                bool isAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
                if (isAvailable)
                {
                    var result = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration("快速登入", "系統需要使用您指紋/臉部辨識"));
                    if (result.Authenticated)
                    {
                        Biometrics.ResultCode = "00";
                        Biometrics.ResultMessage = "成功";
                    }
                    else
                    {
                        Biometrics.ResultCode = "01";
                        Biometrics.ResultMessage = "失敗";
                    }
                }
                else
                {
                    Biometrics.ResultCode = "11";
                    Biometrics.ResultMessage = "行動裝置不支援";
                }

                WebViewData.Content = Biometrics;
                // Both branches run the same script; the JSON is placed inside single quotes, as
                // invokeJavaScriptAction('{"Command":"biometrics","Content":{...}}').
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await WebViewApp.EvaluateJavaScriptAsync($"invokeJavaScriptAction('{JsonConvert.SerializeObject(WebViewData)}');");
                }
                else
                {
                    await WebViewApp.EvaluateJavascript($"invokeJavaScriptAction('{JsonConvert.SerializeObject(WebViewData)}');");
                }
            }
            catch (Exception) { }
        }

        public void OpenCreditCard(string content)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Pushed on the main thread; CreditCard looks for MainPage at the position
                // directly below itself, so nothing may be pushed between them.
                await Navigation.PushAsync(new Views.CreditCard(content));
            });
        }

        public void OpenBrightness(string content)
        {
            // Only a change of state acts, so a second "on" does not overwrite the saved level
            // with 1; any value other than "on" counts as "off".
            if (content.ToLower() != BrightnessSwitch)
            {
                BrightnessSwitch = content.ToLower().Equals("on") ? "on" : "off";
                // The new thread only posts the work back to the main thread, where the brightness
                // service is called.
                Thread thread = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var brightness = DependencyService.Get<Services.IBrightnessService>();
                        // Disposed after use only when the service implements IDisposable;
                        // otherwise the using gets null and disposes nothing.
                        using (brightness as IDisposable)
                        {
                            if (content.ToLower().Equals("on"))
                            {
                                // Example: 0.4 is saved, 1 is set, and a later "off" restores 0.4.
                                Brightness = brightness.GetBrightness();
                                brightness.SetBrightness(1);
                            }
                            else
                            {
                                brightness.SetBrightness(Brightness);
                            }
                        }
                    });
                });
                thread.Start();
            }
        }

        public void OpenLoading(string content)
        {
            // Any value other than "show", in any case, hides the overlay.
            if (content.ToLower().Equals("show"))
            {
                UserDialogs.Instance.ShowLoading("", MaskType.Black);
            }
            else
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        #endregion
    }
}
