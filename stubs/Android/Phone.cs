// Stand-in for the phone: no Android is here to start the app, so this Main plays it. It starts the API server's stand-in
// and points the app at it, launches the activity marked MainLauncher as Android would, and reads one device event a line
// (see README.md). It is compiled into the Android head, whose activity it starts.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using PelvirexApi;
using Plugin.Fingerprint;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Android
{
    public sealed class Phone : IDisposable
    {
        static readonly Type LauncherType = typeof(Phone).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        readonly Instrumentation system = new Instrumentation();
        Activity activity;

        public Phone()
        {
            Api = new PelvirexApiServer();
            Api.PointApp();
        }

        public PelvirexApiServer Api { get; }

        public bool Finished => activity.IsFinishing;

        public static void Main()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                string line;
                while (!phone.Finished && (line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    phone.Send(line);
                }
            }
        }

        public void Start()
        {
            Looper.Prepare();
            Looper.Post(Launch);
            Looper.RunUntilIdle();
        }

        /// <summary>
        /// One device event; returns when the phone has nothing more to do.
        /// </summary>
        public void Send(string line)
        {
            Looper.Post(() => Handle(line.Trim()));
            Looper.RunUntilIdle();
        }

        void Launch()
        {
            activity = (Activity)Activator.CreateInstance(LauncherType);
            activity.Intent = new Intent { Action = Intent.ActionMain };
            system.CallActivityOnCreate(activity, null);
            // Android follows onStart with onResume; this stub has no resume step, so launching
            // stops after OnCreate and OnStart.
            system.CallActivityOnStart(activity);
        }

        void Handle(string line)
        {
            var words = line.Split(' ', 2);
            var text = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "js":
                    var call = text.Split(' ', 2);
                    var name = call[0].Split('.', 2);
                    TopWebView()?.CallInterface(name[0], name.Length > 1 ? name[1] : "", call.Length > 1 ? call[1] : "");
                    break;
                case "tap":
                    TopWebView()?.LoadUrl(text);
                    break;
                case "back":
                    activity.OnBackPressed();
                    break;
                case "sleep":
                    // Android calls onPause before onStop; here sleep only calls OnStop.
                    system.CallActivityOnStop(activity);
                    break;
                case "resume":
                    system.CallActivityOnStart(activity);
                    break;
                case "restart":
                    system.CallActivityOnStop(activity);
                    system.CallActivityOnDestroy(activity);
                    Launch();
                    break;
                case "link":
                    // Takes matches only each filter's action, scheme and host; Android also
                    // checks the intent's categories against the filter.
                    if (Takes(text))
                    {
                        system.CallActivityOnNewIntent(activity, new Intent { Action = Intent.ActionView, DataString = text });
                    }
                    else
                    {
                        Console.WriteLine($"[link] no app takes {text}");
                    }
                    break;
                case "token":
                    FirebasePushNotificationManager.OnNewToken(text);
                    break;
                case "network":
                    Connectivity.NetworkAccess = text == "on" ? NetworkAccess.Internet : NetworkAccess.None;
                    break;
                case "finger":
                    CrossFingerprint.Sensor = text == "match" ? FingerprintSensor.Match : text == "nomatch" ? FingerprintSensor.NoMatch : FingerprintSensor.None;
                    break;
                case "yes":
                case "no":
                    Platform.AnswerAlert(words[0] == "yes");
                    break;
                default:
                    Console.WriteLine($"[phone] unknown event: {line}");
                    break;
            }
        }

        /// <summary>
        /// The web view of the page on top.
        /// </summary>
        static Android.Webkit.WebView TopWebView()
        {
            var page = (Application.Current.MainPage as NavigationPage)?.CurrentPage ?? Application.Current.MainPage;
            var view = (page as ContentPage)?.Content?.LogicalChildren.OfType<WebView>().FirstOrDefault();
            return view == null ? null : Platform.GetRenderer(view)?.Control;
        }

        /// <summary>
        /// Whether an intent filter of the launcher activity takes a view of this URL.
        /// </summary>
        static bool Takes(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && LauncherType.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.Actions.Contains(Intent.ActionView) && f.DataSchemes.Contains(uri.Scheme) && f.DataHosts.Contains(uri.Host));
        }

        public void Dispose()
        {
            if (activity != null)
            {
                system.CallActivityOnDestroy(activity);
            }
            Api.Dispose();
        }
    }
}
