// Stand-in for Rg.Plugins.Popup: the app opens no popup pages, so a back press goes on to the given handler.
using System;
using Android.Content;
using Android.OS;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// The context given to <see cref="Init"/>; null before.
        /// </summary>
        public static Context Context { get; private set; }

        public static void Init(Context context, Bundle bundle)
        {
            Context = context;
        }

        /// <summary>
        /// Gives a back press to the top popup page; with none open, runs the handler and returns false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
