// Stand-in for the Microsoft.AppCenter.Analytics package: tracked events are kept in a list
// instead of being sent.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Tracks the app's events while the service is started and collection is on.
    /// </summary>
    public static class Analytics
    {
        /// <summary>
        /// The events tracked so far, oldest first, with their properties.
        /// </summary>
        public static IList<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents { get; } = new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsCollecting(typeof(Analytics)))
            {
                return;
            }

            lock (TrackedEvents)
            {
                TrackedEvents.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
            }
        }
    }
}
