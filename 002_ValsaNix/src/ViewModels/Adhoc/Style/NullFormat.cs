/*
 * Fallback that never claims a raw format and prints values with group separators and at most two
 * decimals.
 */
namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class NullFormat : IFormat
    {
        public bool CanHandle(string rawformat)
        {
            return false;
        }

        public string GetFormattedString(double value)
        {
            return value.ToString("#,0.##");
        }
    }
}
