/*
 * Maps enum values to ints for bindings, and ints back to the binding's target enum type,
 * returning 0 for any other input.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    public class IntToEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum
                ? (int)value
                : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, 2 becomes targetType's member with value 2.
            return value is int
                ? Enum.ToObject(targetType, value)
                : 0;
        }
    }
}
