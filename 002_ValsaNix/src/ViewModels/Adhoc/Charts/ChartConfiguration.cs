/*
 * Builds the styling settings that chart view models read: a colour palette, a tint colour, a text
 * colour, bar and group spacing, cubic lines and pie value lines. When the constructor gets no
 * colours, it takes the text colour and palette from the current theme, which it gets through
 * Splat's service locator. GetColor then assigns a palette colour to each series index.
 */
using Splat;
using VelreBex.Cache.Theme;
using System.Collections.Generic;
using System.Linq;
using VelreBex.Helper;

namespace ValsaNix.ViewModels.Adhoc.Charts
{
    public class ChartConfiguration
    {
        public ChartConfiguration(
            Xamarin.Forms.Color[] colors = null,
            Xamarin.Forms.Color? tintColor = null,
            Xamarin.Forms.Color? textColor = null)
        {
            BarSpace = 0.2;
            GroupSpace = 0.5;
            LineCubic = true;
            PieUseValueLines = true;
            TintColor = tintColor ?? Xamarin.Forms.Color.Blue;
            // If no text colour is passed, it is derived from the current theme's background
            // colour through LegibilTextColor.
            TextColor = textColor ?? Locator.Current.GetService<IThemeHandler>().CurrentTheme.BackgroundColor.LegibilTextColor();
            // The theme's ChartsColors must be a List<Color>; any other type makes the as-cast
            // yield null, and ToArray then throws.
            Colors = colors ?? (Locator.Current.GetService<IThemeHandler>().CurrentTheme.ChartsColors as List<Xamarin.Forms.Color>).ToArray();
        }

        public Xamarin.Forms.Color[] Colors { get; private set; }
        public Xamarin.Forms.Color TintColor { get; private set; }
        public Xamarin.Forms.Color TextColor { get; private set; }
        public double BarSpace { get; private set; }
        public double GroupSpace { get; private set; }
        public bool LineCubic { get; private set; }
        public bool PieUseValueLines { get; private set; }

        /// <summary>
        /// Indexes wrap around the palette, so series beyond its length reuse colours; without a
        /// palette (a theme without chart colours, or none received yet) every series is tinted.
        /// </summary>
        public Xamarin.Forms.Color GetColor(int index)
        {
            // With five colours, index 7 gives 7 % 5 = 2. A negative index leaves a negative
            // remainder, which is outside the array.
            return Colors.Length == 0 ? TintColor : Colors[index % Colors.Length];
        }
    }
}
