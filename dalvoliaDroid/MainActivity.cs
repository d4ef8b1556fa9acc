/*
 * The app's launcher activity. Its intent filter lets http and https links to the two listed hosts
 * open the app. OnCreate initialises Essentials, dialogs, the fingerprint plugin and push
 * notifications before Xamarin.Forms and the App.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.Fingerprint;
using Plugin.FirebasePushNotification;

namespace dalvolia.Droid
{
    [Activity(Label = "dalvolia", MainLauncher = true)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataSchemes = new[] { "http", "https" },
        DataHosts = new[] { "appweb.example", "memberapp-test.example" })]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            UserDialogs.Init(this);
            // The resolver asks for the current activity at each use, not once here.
            CrossFingerprint.SetCurrentActivityResolver(() => Xamarin.Essentials.Platform.CurrentActivity);
            FirebasePushNotificationManager.Initialize(this, false);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
