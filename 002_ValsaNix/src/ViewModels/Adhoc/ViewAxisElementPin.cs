/*
 * Map pin at an axis element's location, labelled with its name, with the value in Address to
 * three decimals. A null Location throws ArgumentNullException, which AdhocMapViewModel catches.
 */
using System;
using VelreBex.UnifiedView.Model;
using Xamarin.Forms.Maps;

namespace ValsaNix.ViewModels.Adhoc
{
    public class ViewAxisElementPin : Pin
    {
        public ViewAxisElementPin(AxisElement element, double value)
        {
            if (element.Location == null)
            {
                throw new ArgumentNullException(@"The Location is null");
            }

            Position = new Position(element.Location.Latitude, element.Location.Longitude);
            Label = element.Name;
            Address = $"{value:n3}";
        }
    }
}
