using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValsaNix.Helpers
{
    /// <summary>
    /// True when the bound value is set, false when it is null.
    /// </summary>
    public class NullToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
