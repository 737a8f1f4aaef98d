/*
 * Supplies the text for a licenses page by reading embedded resources from this assembly. One
 * resource holds the license details, and the package list is chosen by Device.RuntimePlatform.
 * Both properties read their resource again on every access. A failure is logged as a warning and
 * returns whatever text was read before it, which is empty if nothing was read.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using ValsaNix.Navigation;
using Splat;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Settings.Licenses
{
    public class LicenseViewModel : INavigationModel, IEnableLogger
    {
        public string LicensesText => GetLicenseText();

        public string PackagesText => GetPackageText();

        public NavigationType NavigationType => NavigationType.Stack;

        private string GetPackageText()
        {
            string value = string.Empty;
            string result;
            try
            {
                // On any platform other than iOS or Android, no resource is read, so the result is
                // an empty string.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var assembly = typeof(LicenseViewModel).GetTypeInfo().Assembly;
                    // Uses the first resource name containing the substring. If none matches,
                    // resourceID is null, GetManifestResourceStream throws, and the catch below
                    // handles it.
                    string resourceID = assembly.GetManifestResourceNames().FirstOrDefault(x => x.Contains("iOSNugetPackages"));
                    Stream stream = assembly.GetManifestResourceStream(resourceID);
                    using (var reader = new StreamReader(stream))
                    {
                        value += reader.ReadToEnd();
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    var assembly = typeof(LicenseViewModel).GetTypeInfo().Assembly;
                    string resourceID = assembly.GetManifestResourceNames().FirstOrDefault(x => x.Contains("AndroidNugetPackages"));
                    Stream stream = assembly.GetManifestResourceStream(resourceID);
                    using (var reader = new StreamReader(stream))
                    {
                        value += reader.ReadToEnd();
                    }
                }

                // Turns line breaks into comma separators, so "a\r\nb\n" becomes "a, b, ".
                string help = value.Replace("\r", string.Empty);
                help = help.Replace("\n", ", ");
                result = help;
            }
            catch (System.Exception ex)
            {
                this.Log().Warn("Exception: " + ex.Message);
                // The text read before the exception is returned unformatted, and it is empty when
                // the lookup or the read failed.
                result = value;
            }
            return result;
        }

        private string GetLicenseText()
        {
            string value = string.Empty;
            string result;
            try
            {
                var assembly = typeof(LicenseViewModel).GetTypeInfo().Assembly;
                // This lookup is not split by platform, unlike the package list.
                string resourceID = assembly.GetManifestResourceNames().FirstOrDefault(x => x.Contains("LicensesDetail"));
                Stream stream = assembly.GetManifestResourceStream(resourceID);
                using (var reader = new StreamReader(stream))
                {
                    value += reader.ReadToEnd();
                }

                result = value;
            }
            catch (System.Exception ex)
            {
                this.Log().Warn("Exception: " + ex.Message);
                result = value;
            }
            return result;
        }
    }
}
