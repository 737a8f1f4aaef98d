/*
 * Sets the current activity's status bar to a Xamarin.Forms color converted to its Android value.
 * Any exception, such as when no activity is current, is logged as a warning and the color stays
 * as it was.
 */
namespace ValsaNix.Droid
{
    using System;
    using ValsaNix.Helpers;
    using Plugin.CurrentActivity;
    using Splat;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;

    public class StatusBarColorHandler : IStatusBarColorHandler, IEnableLogger
    {
        public void SetStatusBarColor(Color color)
        {
            try
            {
                CrossCurrentActivity.Current.Activity.Window.SetStatusBarColor(color.ToAndroid());
            }
            catch (Exception ex)
            {
                this.Log().Warn("Failed setting color of StatusBar. " + ex.Message);
            }
        }
    }
}
