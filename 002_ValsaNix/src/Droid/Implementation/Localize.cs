[assembly: Xamarin.Forms.Dependency(typeof(ValsaNix.Droid.Implementation.Localize))]
namespace ValsaNix.Droid.Implementation
{
    using System.Globalization;
    using System.Threading;
    using VelreBex.Resx;

    /// <summary>
    /// The device's language for the app's texts: Android's locale as a .NET culture.
    /// </summary>
    public class Localize : ILocalize
    {
        /// <summary>
        /// The culture of the device's language and country; the language alone where .NET knows no such pair.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            try
            {
                return new CultureInfo(locale.ToString().Replace('_', '-'));
            }
            catch (CultureNotFoundException)
            {
                return new CultureInfo(locale.Language);
            }
        }

        /// <summary>
        /// Formats and texts of the main thread, and of the threads started after, follow the culture.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
    }
}
