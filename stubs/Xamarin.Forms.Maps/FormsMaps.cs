// Stand-in for the Xamarin.Forms.Maps package's Android start: no map is drawn, so it keeps the activity only.
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>
        /// The activity given to <see cref="Init"/>; null before.
        /// </summary>
        public static Activity Activity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}
