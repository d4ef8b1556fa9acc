/*
 * Hosts the navigation stack rooted at MainPage and carries that page's state across app lifecycle
 * events. On sleep, App switches off forced brightness and remembers it was on. It also records
 * whether MainPage had handed a "line" link to another app, along with the base URL to come back
 * to. On resume, App restores brightness and reloads MainPage at the return path of that base.
 * Incoming app links reload MainPage only when their host matches one of the known site URLs.
 */
using System;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;

namespace dalvolia
{
    public partial class App : Application
    {
        /// <summary>
        /// Set in OnSleep after a "line" hand-off; OnResume and OnAppLinkRequestReceived clear it
        /// on both App and MainPage, so the return reload runs once.
        /// </summary>
        public bool UseLinepay;
        public string BrightnessSwitch = "off";
        public string UseWebUrl = "";

        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new MainPage());
        }

        #region 系統內建事件
        protected override void OnStart()
        {
            // Each refreshed push token is stored in Settings, where GetMainPageUrl puts it into
            // the URL token; a page URL built earlier keeps the old value until that URL is
            // rebuilt.
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                Models.Settings.FCM_TOKEN = p.Token;
            };
            CrossFirebasePushNotification.Current.ClearAllNotifications();
        }

        protected override void OnSleep()
        {
            try
            {
                var mainPage = GetMainPage();
                if (mainPage.BrightnessSwitch.Equals("on"))
                {
                    BrightnessSwitch = "on";
                    mainPage.OpenBrightness("off");
                }

                if (mainPage.UseLinepay)
                {
                    // An empty MainPage.UseWebUrl falls back to the default site, so the return
                    // URL built in OnResume has a base.
                    UseWebUrl = string.IsNullOrEmpty(mainPage.UseWebUrl) ? Models.PelvirexAPI.DefaultWebUrl : mainPage.UseWebUrl;
                    UseLinepay = true;
                }
            }
            catch (Exception) { }
        }

        protected override void OnResume()
        {
            try
            {
                var mainPage = GetMainPage();
                if (BrightnessSwitch.Equals("on"))
                {
                    BrightnessSwitch = "off";
                    mainPage.OpenBrightness("on");
                }

                if (UseLinepay)
                {
                    UseLinepay = false;
                    mainPage.UseLinepay = false;
                    mainPage.OpenLoading("show");
                    // Replaces the page content with a new web view at base +
                    // "/Sale/APPReturnBack"; the overlay shown above stays until OpenLoading gets
                    // a value other than "show", such as through the page's "loading" command.
                    mainPage.Content = mainPage.MainPageInitial($"{UseWebUrl}/Sale/APPReturnBack");
                }
            }
            catch (Exception) { }
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            if (uri.Segments != null)
            {
                try
                {
                    var mainPage = GetMainPage();
                    if (!IsSiteUri(uri, mainPage))
                    {
                        return;
                    }
                    // A link that replaces the page also stands in for the pending return reload,
                    // so a later OnResume does not load the return path as well.
                    if (UseLinepay)
                    {
                        UseLinepay = false;
                        mainPage.UseLinepay = false;
                    }
                    mainPage.OpenLoading("show");
                    mainPage.Content = mainPage.MainPageInitial(uri.ToString());
                }
                catch (Exception) { }
            }
        }
        #endregion

        #region 其他Function
        private MainPage GetMainPage()
        {
            // Relies on MainPage being the NavigationPage root; any other root gives null through
            // the as-cast, and the callers' catch blocks absorb the exception that follows.
            return ((NavigationPage)Current.MainPage).Navigation.NavigationStack[0] as MainPage;
        }

        private static bool IsSiteUri(Uri uri, MainPage mainPage)
        {
            if (uri == null || !uri.IsAbsoluteUri || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            {
                return false;
            }

            // Only absolute http(s) URIs pass. Hosts are compared case-insensitively against the
            // page's base, the stored, default and test URLs; null or non-absolute entries fail
            // TryCreate and are skipped.
            foreach (var baseUrl in new[] { mainPage?.UseWebUrl, Models.Settings.APP_WEB_URL, Models.PelvirexAPI.DefaultWebUrl, Models.PelvirexAPI.TestWebUrl })
            {
                if (Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri baseUri) && string.Equals(uri.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
