/*
 * Extends the map with a bindable PinSource so pins can be supplied by data binding. A non-null
 * value is copied into the map's Pins from the propertyChanging callback, before the value is
 * stored. A null value leaves the existing pins as they are.
 */
using System.Collections.Generic;
using Xamarin.Forms.Maps;
using Xamarin.Forms;


namespace ValsaNix.Views.AdHoc.Map
{
    public class CustomMap : Xamarin.Forms.Maps.Map
    {
        //see iteam source https://forums.xamarin.com/discussion/62236/mvvm-image-virtualization-infinite-lazy-loaded-grid

        public static readonly BindableProperty PinSourceProperty = BindableProperty.Create(
               propertyName: "PinSource",
               returnType: typeof(IEnumerable<Pin>),
               declaringType: typeof(CustomMap),
               propertyChanging: (bindable, oldValue, newValue) =>
               {
                if (newValue == null)
                   {
                    return;
                   }
                ((CustomMap)bindable).SetPins((IEnumerable<Pin>)newValue);
                   }
               );


        public IEnumerable<Pin> PinSource
               {
                    get
                    {
                    return (IEnumerable<Pin>)GetValue(PinSourceProperty);
                    }
                    set
                    {
                        // Assigning a collection that Equals the current one returns early, so its
                        // pins are not read again even if its contents have changed.
                        if (Equals(PinSource, value))
                        {
                            return;
                            }SetValue(PinSourceProperty, value);OnPropertyChanged("PinSource");
                    }
        }

        /// <summary>
        /// The map shows the pins of the new source in place of the ones shown before.
        /// </summary>
        private void SetPins(IEnumerable<Pin> pins)
        {
            Pins.Clear();
            // The sequence is enumerated only at assignment, so later changes to it do not reach
            // the map.
            foreach (Pin pin in pins)
            {
                Pins.Add(pin);
            }
        }


    }
}
