// Replacement of the Xamarin.Essentials package: the main thread as Xamarin.Forms dispatches to it.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Runs work on the app's main thread.
    /// </summary>
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
    }
}
