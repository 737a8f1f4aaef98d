/*
 * Reads and sets the device orientation as a DeviceOrientations value, which has an Undefined
 * member beside two landscape and two portrait members.
 */
namespace ValsaNix.Views.Report.Orientation
{
    public interface IDeviceOrientationHandler
    {
        DeviceOrientations GetOrientation();

        void ChangeOrientation(DeviceOrientations orientation);
    }

    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        ReverseLandscape,
        Portrait,
        ReversePortrait
    }
}
