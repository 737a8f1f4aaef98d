// Stand-in for the Plugin.DeviceOrientation package: a device that does not turn; a lock asked
// for is recorded.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    /// <summary>
    /// The ways a device can be held.
    /// </summary>
    public enum DeviceOrientations
    {
        Undefined,
        Portrait,
        Landscape,
    }

    /// <summary>
    /// Reports the device's orientation and locks the screen to one.
    /// </summary>
    public interface IDeviceOrientation
    {
        DeviceOrientations CurrentOrientation { get; }

        void LockOrientation(DeviceOrientations orientation);

        void UnlockOrientation();
    }
}

namespace Plugin.DeviceOrientation
{
    /// <summary>
    /// The device's orientation.
    /// </summary>
    public static class CrossDeviceOrientation
    {
        public static OrientationDevice Current { get; } = new OrientationDevice();
    }

    /// <summary>
    /// A device held as <see cref="CurrentOrientation"/> says; the screen lock is kept in
    /// <see cref="LockedOrientation"/>.
    /// </summary>
    public class OrientationDevice : IDeviceOrientation
    {
        public DeviceOrientations CurrentOrientation { get; set; } = DeviceOrientations.Portrait;

        /// <summary>
        /// The orientation the screen is locked to, or null when it is not locked.
        /// </summary>
        public DeviceOrientations? LockedOrientation { get; private set; }

        public void LockOrientation(DeviceOrientations orientation)
        {
            this.LockedOrientation = orientation;
        }

        public void UnlockOrientation()
        {
            this.LockedOrientation = null;
        }
    }
}
