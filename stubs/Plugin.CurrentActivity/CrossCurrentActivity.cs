// Stand-in for Plugin.CurrentActivity: holds the activity the app says is current.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            /// <summary>
            /// Keeps only this activity; the real plugin tracks later activities too.
            /// </summary>
            public void Init(Activity activity, Bundle bundle)
            {
                this.Activity = activity;
            }
        }
    }
}
