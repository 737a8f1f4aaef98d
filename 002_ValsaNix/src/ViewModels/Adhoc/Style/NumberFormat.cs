/*
 * Accepts letter-free formats that end in a character, an optional dot, zeros and an optional
 * percent sign, such as "#,##0.00" or "0.0%".
 */
using System.Text.RegularExpressions;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class NumberFormat : IFormat
    {
        private string rawformat;

        public bool CanHandle(string rawformat)
        {
            if (Regex.Match(rawformat, "[a-zA-Z]", RegexOptions.IgnoreCase).Success)
            {
                return false;
            }

            // Saved before the regex test and read by GetFormattedString, so a rejected
            // letter-free string still replaces it.
            this.rawformat = rawformat;
            var regexString = ".\\.?0+%?$";
            return Regex.Match(rawformat, regexString, RegexOptions.IgnoreCase).Success;
        }

        public string GetFormattedString(double value)
        {
            return value.ToString(rawformat);
        }
    }
}
