/*
 * Android side of IDeviceOrientationHandler, registered with the Xamarin.Forms dependency service.
 * GetOrientation maps the default display's rotation to the shared enum. ChangeOrientation sets
 * the current activity's requested orientation. Both landscape values map to sensor landscape and
 * both portrait values to sensor portrait, so the user can still flip the device within the chosen
 * axis. Undefined hands the choice back to the sensor.
 */
[assembly: Xamarin.Forms.Dependency(typeof(ValsaNix.Droid.DeviceOrientationHandler))]
namespace ValsaNix.Droid
{
    using System;
    using Android.App;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using ValsaNix.Views.Report.Orientation;

    public class DeviceOrientationHandler : IDeviceOrientationHandler
    {
        public DeviceOrientationHandler()
        {
        }

        public static void Init()
        {
        }

        public DeviceOrientations GetOrientation()
        {
            // GetSystemService returns a plain Java object, so JavaCast is needed to use it as the
            // window manager.
            var windowManager = Application.Context.GetSystemService("window").JavaCast<IWindowManager>();
            var rotation = windowManager.DefaultDisplay.Rotation;

            // Rotation is measured from the display's natural orientation; for a phone held
            // upright that is 0, and 90 or 270 means it is turned on its side.
            if (rotation == SurfaceOrientation.Rotation90)
            {
                return DeviceOrientations.Landscape;
            }
            else if (rotation == SurfaceOrientation.Rotation270)
            {
                return DeviceOrientations.ReverseLandscape;
            }
            else if (rotation == SurfaceOrientation.Rotation0)
            {
                return DeviceOrientations.Portrait;
            }
            else
            {
                // The only remaining rotation value is Rotation180.
                return DeviceOrientations.ReversePortrait;
            }
        }

        void IDeviceOrientationHandler.ChangeOrientation(DeviceOrientations orientation)
        {
            Console.WriteLine("Change the orientation");
            switch (orientation)
            {
                case DeviceOrientations.Landscape:
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.RequestedOrientation =
                        Android.Content.PM.ScreenOrientation.SensorLandscape;
                    break;
                case DeviceOrientations.ReverseLandscape:
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.RequestedOrientation =
                        Android.Content.PM.ScreenOrientation.SensorLandscape;
                    break;
                case DeviceOrientations.Portrait:
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.RequestedOrientation =
                        Android.Content.PM.ScreenOrientation.SensorPortrait;
                    break;
                case DeviceOrientations.ReversePortrait:
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.RequestedOrientation =
                        Android.Content.PM.ScreenOrientation.SensorPortrait;
                    break;
                case DeviceOrientations.Undefined:
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.RequestedOrientation =
                        Android.Content.PM.ScreenOrientation.Sensor;
                    break;
            }
        }
    }
}
