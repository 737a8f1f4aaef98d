/*
 * Base for currency formats: a subclass matches a raw format that contains its keyword, and
 * formats values as currency ("C") in a named culture.
 */
using System.Globalization;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public abstract class CurrencyFormat : IFormat
    {
        public bool CanHandle(string rawformat, string keyword)
        {
            // Null or empty raw formats never match.
            if (string.IsNullOrEmpty(rawformat))
            {
                return false;
            }

            return rawformat.Contains(keyword);
        }

        public string GetFormattedString(double value, string cultureInfo)
        {
            return value.ToString("C", CultureInfo.CreateSpecificCulture(cultureInfo));
        }

        public abstract bool CanHandle(string rawformat);
        public abstract string GetFormattedString(double value);
    }
}
