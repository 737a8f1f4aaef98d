// Stand-in for the Plugin.Fingerprint package: a device whose biometric sensor is absent unless
// a test gives it one, and which then authenticates as that test says.
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    /// <summary>
    /// The kind of biometric sensor.
    /// </summary>
    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face,
    }

    /// <summary>
    /// How an authentication ended.
    /// </summary>
    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
    }

    /// <summary>
    /// The outcome of an authentication.
    /// </summary>
    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    /// <summary>
    /// A biometric sensor.
    /// </summary>
    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication);

        Task<AuthenticationType> GetAuthenticationTypeAsync();

        /// <summary>
        /// Asks the user to authenticate, giving the reason.
        /// </summary>
        Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason);
    }
}

namespace Plugin.Fingerprint
{
    /// <summary>
    /// The device's biometric sensor.
    /// </summary>
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new FingerprintDevice();

        /// <summary>
        /// The sensor the device has; None, the start value, means no sensor is available.
        /// </summary>
        public static AuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Answers each authentication, given the reason shown; while none is set, the user
        /// cancels.
        /// </summary>
        public static Func<string, FingerprintAuthenticationResultStatus> Authenticator { get; set; }

        /// <summary>
        /// Finds the activity the sensor's prompt would show over; null until set.
        /// </summary>
        public static Func<Android.App.Activity> CurrentActivityResolver { get; private set; }

        public static void SetCurrentActivityResolver(Func<Android.App.Activity> resolver)
        {
            CurrentActivityResolver = resolver;
        }

        private class FingerprintDevice : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication)
            {
                return Task.FromResult(AuthenticationType != AuthenticationType.None);
            }

            public Task<AuthenticationType> GetAuthenticationTypeAsync()
            {
                return Task.FromResult(AuthenticationType);
            }

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason)
            {
                var status = AuthenticationType == AuthenticationType.None
                    ? FingerprintAuthenticationResultStatus.NotAvailable
                    : Authenticator?.Invoke(reason) ?? FingerprintAuthenticationResultStatus.Canceled;
                return Task.FromResult(new FingerprintAuthenticationResult { Status = status });
            }
        }
    }
}
