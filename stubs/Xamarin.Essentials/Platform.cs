// Replacement of the Xamarin.Essentials package: its Android start, which keeps the app's activity.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// The activity given to <see cref="Init"/>; null before.
        /// </summary>
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }
}
