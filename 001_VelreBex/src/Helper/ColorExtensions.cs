using Xamarin.Forms;

namespace VelreBex.Helper
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Black or white, whichever reads better on the given background (by its perceived brightness).
        /// </summary>
        public static Color LegibilTextColor(this Color background)
        {
            var brightness = (0.299 * background.R) + (0.587 * background.G) + (0.114 * background.B);
            return brightness > 0.5 ? Color.Black : Color.White;
        }
    }
}
