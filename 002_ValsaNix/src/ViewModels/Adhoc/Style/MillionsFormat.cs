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
    }
}
