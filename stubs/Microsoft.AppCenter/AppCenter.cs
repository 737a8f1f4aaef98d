// Stand-in for the Microsoft.AppCenter package: nothing is sent anywhere; what the app starts and
// switches is kept so that the services and a test can read it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Starts the App Center services and switches collection on and off.
    /// </summary>
    public static class AppCenter
    {
        private static readonly List<Type> StartedServices = new List<Type>();

        public static string AppSecret { get; private set; }

        public static string UserId { get; private set; }

        /// <summary>
        /// Whether collection is on; it is on from the start until switched off.
        /// </summary>
        public static bool IsEnabled { get; private set; } = true;

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            lock (StartedServices)
            {
                StartedServices.AddRange(services);
            }
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            IsEnabled = enabled;
            return Task.CompletedTask;
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// Whether the service was started and collection is on.
        /// </summary>
        public static bool IsCollecting(Type service)
        {
            lock (StartedServices)
            {
                return IsEnabled && StartedServices.Contains(service);
            }
        }
    }
}
