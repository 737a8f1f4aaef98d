/*
 * Reads the current culture and sets a new locale from a CultureInfo.
 */
using System.Globalization;

namespace VelreBex.Resx
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
