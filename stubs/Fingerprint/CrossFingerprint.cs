// Stand-in for the Plugin.Fingerprint package, which no registry here serves.
// It is the phone's sensor: absent until the phone says otherwise (the start's "finger" line), and a scan gives what it is set to.
using System;
using System.Threading.Tasks;
using Android.App;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}

namespace Plugin.Fingerprint
{
    public enum FingerprintSensor
    {
        None,
        Match,
        NoMatch
    }

    public static class CrossFingerprint
    {
        /// <summary>
        /// What the phone's sensor is: absent, or what the next scan gives.
        /// </summary>
        public static FingerprintSensor Sensor { get; set; } = FingerprintSensor.None;

        public static IFingerprint Current { get; } = new SensorFingerprint();

        public static void SetCurrentActivityResolver(Func<Activity> resolver)
        {
        }

        class SensorFingerprint : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
            {
                return Task.FromResult(Sensor != FingerprintSensor.None);
            }

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
            {
                Console.WriteLine($"[fingerprint] {authRequestConfig.Title} | {authRequestConfig.Reason}");
                return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = Sensor == FingerprintSensor.Match });
            }
        }
    }
}
