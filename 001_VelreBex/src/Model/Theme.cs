using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using VelreBex.Request;
using Xamarin.Forms;

namespace VelreBex.Model
{
    /// <summary>
    /// Theme configured on the server (reply of retrieveTheme): texts and colours by key. A colour
    /// is read from <see cref="Colors"/> under its property's name (e.g. "PrimaryColor"); one the
    /// theme does not set is <see cref="Color.Default"/>.
    /// </summary>
    public class Theme : IResponse
    {
        private const string ChartColorPrefix = "BarChart_Color";

        /// <summary>
        /// Account the theme belongs to; set after fetching.
        /// </summary>
        public string Identifier { get; set; }

        public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Colours as hex strings ("#cfc", "#ccffcc", "#80ccffcc").
        /// </summary>
        public Dictionary<string, string> Colors { get; set; } = new Dictionary<string, string>();

        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;

        [JsonIgnore]
        public Color TopBarBackgroundColor => this.GetColor(nameof(this.TopBarBackgroundColor));

        [JsonIgnore]
        public Color PrimaryColor => this.GetColor(nameof(this.PrimaryColor));

        [JsonIgnore]
        public Color BackgroundColor => this.GetColor(nameof(this.BackgroundColor));

        [JsonIgnore]
        public Color BackgroundColorLegibilGreyTextColor => this.GetColor(nameof(this.BackgroundColorLegibilGreyTextColor));

        [JsonIgnore]
        public Color ChartPositiveColor => this.GetColor(nameof(this.ChartPositiveColor));

        [JsonIgnore]
        public Color ChartNegativeColor => this.GetColor(nameof(this.ChartNegativeColor));

        /// <summary>
        /// The chart series colours "BarChart_Color1", "BarChart_Color2", … in the order of their number.
        /// </summary>
        [JsonIgnore]
        public IList<Color> ChartsColors => (this.Colors ?? new Dictionary<string, string>())
            .Where(color => color.Key.StartsWith(ChartColorPrefix, StringComparison.Ordinal) && int.TryParse(color.Key.Substring(ChartColorPrefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            .OrderBy(color => int.Parse(color.Key.Substring(ChartColorPrefix.Length), CultureInfo.InvariantCulture))
            .Select(color => Color.FromHex(color.Value))
            .ToList();

        private Color GetColor(string key)
        {
            return this.Colors != null && this.Colors.TryGetValue(key, out var hex) ? Color.FromHex(hex) : Color.Default;
        }
    }
}
