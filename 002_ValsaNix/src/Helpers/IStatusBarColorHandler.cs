/*
 * Platform hook that sets the device status bar to a Xamarin.Forms color.
 */
using Xamarin.Forms;

namespace ValsaNix.Helpers
{
    public interface IStatusBarColorHandler
    {
        void SetStatusBarColor(Color color);
    }
}
