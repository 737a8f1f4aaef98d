using System;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class ThousandsFormat : IFormat
    {
        /// <summary>
        /// True for any format string that contains "K", anywhere in the string.
        /// </summary>
        public bool CanHandle(string rawformat)
        {
            if (String.IsNullOrEmpty(rawformat))
                return false;
            else
                return rawformat.Contains("K");
        }

        /// <summary>
        /// Shows the value in thousands with up to two decimals, e.g. 1234567 gives "1,234.57K".
        /// </summary>
        public string GetFormattedString(double value)
        {
            return (value / 1000).ToString("#,0.##") + "K";
        }
    }
}
