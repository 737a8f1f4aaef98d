/*
 * An Image that stores a TintColor bindable property, transparent by default, and raises a change
 * notification whenever a different color is set.
 */
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    public class TintedImage : Image
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImage), Color.Transparent, BindingMode.OneWay);

        public Color TintColor
        {
            get => (Color) GetValue(TintColorProperty);
            set
            {
                // An equal color returns early, so no redundant change notification fires.
                if (TintColor == value)
                    return;

                SetValue(TintColorProperty, value);
                OnPropertyChanged(nameof(TintColor));
            }
        }
    }
}
