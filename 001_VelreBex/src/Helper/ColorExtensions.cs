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

        /// <summary>
        /// A shade of the background a little darker (on a light one) or lighter (on a dark one), to set areas off
        /// from it. The platform's default colour stays as it is.
        /// </summary>
        public static Color BackgroundHighlighted(this Color background)
        {
            if (background.IsDefault)
            {
                return background;
            }

            return background.AddLuminosity(background.Luminosity > 0.5 ? -0.05 : 0.05);
        }
    }
}
