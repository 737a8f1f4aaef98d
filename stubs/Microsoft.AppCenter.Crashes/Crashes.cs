// Stand-in for the Microsoft.AppCenter.Crashes package: tracked errors are kept in a list
// instead of being sent.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Tracks handled errors while the service is started and collection is on.
    /// </summary>
    public static class Crashes
    {
        /// <summary>
        /// The errors tracked so far, oldest first.
        /// </summary>
        public static IList<Exception> TrackedErrors { get; } = new List<Exception>();

        public static void TrackError(Exception exception)
        {
            if (!AppCenter.IsCollecting(typeof(Crashes)))
            {
                return;
            }

            lock (TrackedErrors)
            {
                TrackedErrors.Add(exception);
            }
        }
    }
}
