/*
 * Runs the app end to end through a Phone: each test starts a new install with a connection and no
 * fingerprint sensor, and sends console lines such as restart, tap, link, back, sleep, resume or
 * js calls to jsBridge.invokeAction. Every console write is captured, and assertions read the
 * printed markers. LaunchToken decrypts the token in a loaded site URL with the phone's API key
 * and IV, so tests can check its DeviceID, version, source and push token.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Android;
using Android.OS;
using dalvolia.Models;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace dalvolia.Tests
{
    /// <summary>
    /// The jobs of the app, started through the phone's launcher and driven by its console lines, as from the start command.
    /// </summary>
    public sealed class PhoneTests : IDisposable
    {
        /// <summary>
        /// The folder is per process, so test runs at the same time never share a settings file.
        /// The constructor points XDG_DATA_HOME here, and .NET on Linux uses that variable for
        /// LocalApplicationData, which is where CrossSettings writes its JSON file.
        /// </summary>
        static readonly string DataHome = Path.Combine(Path.GetTempPath(), $"dalvolia-tests-{Environment.ProcessId}");
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;
        readonly Phone phone;
        readonly string launch;

        /// <summary>
        /// A new install on a phone with a connection and no fingerprint sensor.
        /// </summary>
        public PhoneTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            // Removing the folder wipes saved settings, such as the DeviceID and the refreshed
            // site URL, so each test starts as a new install.
            if (Directory.Exists(DataHome))
            {
                Directory.Delete(DataHome, true);
            }
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            CrossFingerprint.Sensor = FingerprintSensor.None;
            // Output is redirected before the Phone is built and started, so everything printed at
            // launch ends up in launch. Dispose restores the original writer.
            Console.SetOut(output);
            phone = new Phone();
            phone.Start();
            launch = output.ToString();
        }

        public void Dispose()
        {
            phone.Dispose();
            Console.SetOut(console);
        }

        string Send(string line) => Shown(() => phone.Send(line));

        /// <summary>
        /// What the phone shows while the app does this work on its main thread.
        /// </summary>
        string OnMainThread(Action work) => Shown(() =>
        {
            Looper.Post(work);
            Looper.RunUntilIdle();
        });

        string Shown(Action action)
        {
            // The result is cut by length: if 120 characters were printed before and the action
            // printed 30 more, only those 30 are returned.
            var start = output.ToString().Length;
            action();
            return output.ToString().Substring(start);
        }

        /// <summary>
        /// This builds the JSON a page would pass to jsBridge.invokeAction. Content is a string, so
        /// JSON content is sent escaped inside it, and a null content is serialized as null.
        /// </summary>
        string Command(string command, string content = null) => Send("js jsBridge.invokeAction " + JsonConvert.SerializeObject(new clsWebViewData { Command = command, Content = content }));

        MainPage Main => (MainPage)((NavigationPage)Application.Current.MainPage).RootPage;

        clsWebUrlToken LaunchToken(string shown)
        {
            // Takes the first printed [web] URL that has a token parameter. If there is none, the
            // match is empty and new Uri throws, so the test fails.
            var token = HttpUtility.ParseQueryString(new Uri(Regex.Match(shown, @"\[web\] (\S+\?token=\S+)").Groups[1].Value).Query)["token"];
            return JsonConvert.DeserializeObject<clsWebUrlToken>(PelvirexAPI.DecryptAES256_STD(token, phone.Api.Key, phone.Api.IV));
        }

        [Fact]
        public void LaunchLoadsTheSiteWithItsToken()
        {
            Assert.Contains("[web] https://appweb.example?token=", launch);
            var token = LaunchToken(launch);
            // The DeviceID must be 32 uppercase hexadecimal characters.
            Assert.Matches("^[0-9A-F]{32}$", token.DeviceID);
            Assert.Equal(PelvirexAPI.AppVersion, token.Version);
            Assert.Equal(PelvirexAPI.AppName, token.Source);
            // A restart must reuse the saved DeviceID instead of making a new one.
            Assert.Equal(token.DeviceID, LaunchToken(Send("restart")).DeviceID);
        }

        [Fact]
        public void NoConnectionShowsAnAlertAndLoadsWhenItComesBack()
        {
            Send("network off");
            var offline = Send("restart");
            Assert.Contains("[alert]  | 無網路連線，請檢查網路連線狀態。 | 確定", offline);
            Assert.DoesNotContain("[web]", offline);
            // Turning the network back on must load the site with a token, without a restart.
            Assert.NotNull(LaunchToken(Send("network on")));
        }

        [Fact]
        public void RefreshedSiteUrlLoadsOnTheNextLaunch()
        {
            // The refreshed URL is saved after launch, so this waits up to ten seconds for it. If
            // it times out, the next assertion fails.
            SpinWait.SpinUntil(() => Settings.APP_WEB_URL == "https://appweb2.example", 10000);
            Assert.Contains("[web] https://appweb2.example?token=", Send("restart"));
        }

        [Fact]
        public void PushTokenGoesIntoTheNextLaunchToken()
        {
            Assert.Contains("[notifications] cleared", launch);
            // Until a push token arrives, FCMToken is empty. The token line hands PUSH-1 to the
            // app, and it shows up in the token after the next restart.
            Assert.Equal("", LaunchToken(launch).FCMToken);
            Send("token PUSH-1");
            Assert.Equal("PUSH-1", LaunchToken(Send("restart")).FCMToken);
        }

        [Fact]
        public void ShareOpensTheShareSheet()
        {
            // The command name matches in any case, as "share" and "SHARE" show. The empty field
            // is the Uri for a text share and the Text for a URI share.
            Assert.Contains("[share] 分享 | 好文 | ", Command("share", "{\"Type\":\"text\",\"Title\":\"分享\",\"Text\":\"好文\"}"));
            Assert.Contains("[share] 分享 |  | https://appweb.example/a", Command("SHARE", "{\"Type\":\"URI\",\"Title\":\"分享\",\"Uri\":\"https://appweb.example/a\"}"));
        }

        [Fact]
        public void BiometricsAnswersThePage()
        {
            // ResultCode is 11 with no sensor, 00 for a matching scan and 01 for a scan that
            // doesn't match.
            Assert.Contains("[js] invokeJavaScriptAction('{\"Command\":\"biometrics\",\"Content\":{\"ResultCode\":\"11\"", Command("biometrics"));
            Send("finger match");
            Assert.Contains("{\"ResultCode\":\"00\"", Command("biometrics"));
            Send("finger nomatch");
            Assert.Contains("{\"ResultCode\":\"01\"", Command("biometrics"));
        }

        [Fact]
        public void PayOpensTheCardPageUntilItReturnsHome()
        {
            var pay = Command("pay", "https://pay.example/card");
            Assert.Contains("[page] pushed 信用卡付款", pay);
            Assert.Contains("[web] https://pay.example/card", pay);
            var card = ((NavigationPage)Application.Current.MainPage).CurrentPage;
            Assert.True(NavigationPage.GetHasBackButton(card));
            // Pressing back on the card page prints nothing, so the page stays open.
            Assert.Equal("", Send("back"));

            // A URL with RETEXVIEWMODE=HOME shows the loading indicator, pops the card page and
            // loads that URL on the main page exactly once.
            var home = Send("tap https://appweb.example/Sale/Finish?RETEXVIEWMODE=HOME");
            Assert.Contains("[loading] show", home);
            Assert.Contains("[page] popped 信用卡付款", home);
            Assert.Single(Regex.Matches(home, @"\[web\] https://appweb.example/Sale/Finish\?RETEXVIEWMODE=HOME"));
            Assert.IsType<MainPage>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public void BrightnessIsRaisedAndPutBack()
        {
            Assert.Equal("[brightness] 1\n", Command("brightness", "on"));
            // A second call with "ON" prints nothing, but "off" still puts brightness back to -1.
            Assert.Equal("", Command("brightness", "ON"));
            Assert.Equal("[brightness] -1\n", Command("brightness", "off"));
        }

        [Fact]
        public void LoadingIndicatorShowsAndHides()
        {
            Assert.Equal("[loading] show\n", Command("loading", "show"));
            Assert.Equal("[loading] hide\n", Command("loading", "done"));
        }

        [Fact]
        public void UnknownOrUnreadableCommandsAreIgnored()
        {
            Assert.Equal("", Command("vibrate", "on"));
            Assert.Equal("", Send("js jsBridge.invokeAction {not json"));
        }

        [Fact]
        public void OutsideLinksOpenOutsideTheApp()
        {
            foreach (var url in new[] { "mailto:a@appweb.example", "tel:0800000000", "https://bank.example/?a=1&RETEXVIEWMODE=OU", "line://pay/1" })
            {
                Assert.Equal($"[open] {url}\n", Send("tap " + url));
            }
            Assert.True(Main.UseLinepay);
        }

        [Fact]
        public void SleepAndResumeKeepBrightnessAndFinishLinePay()
        {
            Command("brightness", "on");
            Send("tap line://pay/1");
            Assert.Equal("[brightness] -1\n", Send("sleep"));
            var resumed = Send("resume");
            Assert.Contains("[brightness] 1", resumed);
            Assert.Contains("[web] https://appweb.example/Sale/APPReturnBack", resumed);
            Assert.DoesNotContain("APPReturnBack", Send("sleep") + Send("resume"));
        }

        [Fact]
        public void AppLinksOfKnownSitesLoad()
        {
            Send("tap line://pay/1");
            Send("sleep");
            var link = Send("link https://memberapp-test.example/Member?id=1");
            Assert.Contains("[loading] show", link);
            Assert.Contains("[web] https://memberapp-test.example/Member?id=1", link);
            Assert.DoesNotContain("APPReturnBack", Send("resume"));

            // For an unknown host, the app's link handler prints nothing, and the phone's link
            // line reports that no app takes the link.
            Assert.Equal("", OnMainThread(() => Application.Current.SendOnAppLinkRequestReceived(new Uri("https://other.example/Member"))));
            Assert.Equal("[link] no app takes https://other.example/Member\n", Send("link https://other.example/Member"));
        }

        [Fact]
        public void BackGoesBackThenAsksBeforeLeaving()
        {
            Send("tap https://appweb.example/Member");
            // The first back returns to the token URL. The second, on the start page, asks before
            // leaving, and answering "no" leaves the app running.
            Assert.StartsWith("[web] back to https://appweb.example?token=", Send("back"));
            Assert.Equal("[alert] 離開應用程式 | 是否確定離開？ | 確定 / 取消\n", Send("back"));
            Assert.Equal("", Send("no"));
            Assert.False(phone.Finished);
        }

        [Fact]
        public void WebRedirectLoadsTheUrl()
        {
            Assert.Contains("[web] https://appweb.example/News", OnMainThread(() => Main.WebRedirect("https://appweb.example/News")));
        }

        [Fact]
        public void BridgeAddsItsFunctionToEachPageAndCleansUp()
        {
            // Every page load prints the invokeCSharpAction injection, so the page can reach
            // jsBridge.
            Assert.Contains("[js] javascript: function invokeCSharpAction(data){jsBridge.invokeAction(data);}", Send("tap https://appweb.example/Member"));
            var old = Main.WebViewApp;
            Assert.NotNull(old.EvaluateJavascript);
            // Following a link replaces WebViewApp. A loading command sent to the old view then
            // prints nothing.
            Send("link https://appweb.example/Member");
            Assert.NotSame(old, Main.WebViewApp);
            Assert.Equal("", OnMainThread(() => old.InvokeAction("{\"Command\":\"loading\",\"Content\":\"show\"}")));
        }
    }
}
