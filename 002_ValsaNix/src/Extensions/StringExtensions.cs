/*
 * Inserts spaces into camel-case text, and looks up a localized resource string from a property
 * name.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using VelreBex.Resx;
using Splat;

namespace ValsaNix.Extensions
{
    public static class StringExtensions
    {
        public static string SplitCamelCase(this string str)
        {
            // The first pass splits an acronym from the next word and the second splits a
            // lowercase letter from the capital after it, so "HTTPServerName" becomes "HTTP
            // ServerName" and then "HTTP Server Name".
            return Regex.Replace(Regex.Replace(str, "(\\P{Ll})(\\P{Ll}\\p{Ll})", "$1 $2"), "(\\p{Ll})(\\P{Ll})", "$1 $2");
        }

        public static string Translated(this string str)
        {
            try
            {
                // An unknown name leaves prop null, so GetValue throws and the catch returns the
                // key itself.
                var prop = typeof(AppResources).GetProperty(str, BindingFlags.Public | BindingFlags.Static);
                return (string) prop.GetValue(null);
            }
            catch (System.Exception e)
            {
                LogHost.Default.Error($"Failed to read the translation for: {str}");
                LogHost.Default.Error(e, e.Message);
                return str;
            }
        }
    }
}
