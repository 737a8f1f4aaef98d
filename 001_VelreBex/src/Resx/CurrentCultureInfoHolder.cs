/*
 * Mutable holder for one CultureInfo value, null until it is assigned.
 */
using System.Globalization;
using Xamarin.Forms;

namespace VelreBex.Resx
{
    public class CurrentCultureInfoHolder
    {
        public CultureInfo CultureInfo { get; set; }
    }
}
