using System;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class MillionsFormat : IFormat
    {
        /// <summary>
        /// True for any format string that contains "M", anywhere in the string.
        /// </summary>
        public bool CanHandle(string rawformat)
        {
            if (String.IsNullOrEmpty(rawformat))
                return false;
            else
                return rawformat.Contains("M");
        }

        /// <summary>
        /// Shows the value in millions with up to two decimals, e.g. 1234567 gives "1.23M".
        /// </summary>
        public string GetFormattedString(double value)
        {
            return (value / 1000000).ToString("#,0.##") + "M";
        }
    }
}
