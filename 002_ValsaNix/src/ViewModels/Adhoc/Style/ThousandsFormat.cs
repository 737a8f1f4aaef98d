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
    }
}
