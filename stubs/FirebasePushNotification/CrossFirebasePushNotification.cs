// Stand-in for the Plugin.FirebasePushNotification package, which no registry here serves.
// It is the push service's side of the phone: the phone hands it a token (the start's "token" line) and it raises OnTokenRefresh.
using System;
using Android.Content;

namespace Plugin.FirebasePushNotification
{
    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public interface IFirebasePushNotification
    {
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        void ClearAllNotifications();
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instance;
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static readonly FirebasePushNotificationManager Instance = new FirebasePushNotificationManager();

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        public static void Initialize(Context context, bool resetToken)
        {
        }

        /// <summary>
        /// The push service hands the app a new registration token.
        /// </summary>
        public static void OnNewToken(string token)
        {
            Instance.OnTokenRefresh?.Invoke(Instance, new FirebasePushNotificationTokenEventArgs(token));
        }

        public void ClearAllNotifications()
        {
            Console.WriteLine("[notifications] cleared");
        }
    }
}
