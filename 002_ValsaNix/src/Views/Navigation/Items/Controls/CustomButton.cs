/*
 * Image button with a transparent background and border, whose padding a bindable flag can clear,
 * and which carries a bindable tint colour.
 */
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    public class CustomButton : ImageButton
    {
        public CustomButton()
        {
            BackgroundColor = Color.Transparent;
            BorderColor = Color.Transparent;
            // 25 units left and right, 14 top and bottom, kept until AddPadding becomes false.
            Padding = new Thickness(25, 14);
        }

        public bool AddPadding
        {
            get { return (bool)GetValue(AddPaddingProperty); }
            set
            {
                // Equal values are skipped, so no redundant change notification is raised.
                if (AddPadding != value)
                {
                    SetValue(AddPaddingProperty, value);
                    OnPropertyChanged();
                }
            }
        }
        public static readonly BindableProperty AddPaddingProperty =
            BindableProperty.Create("AddPadding", typeof(bool), typeof(CustomButton), true, propertyChanging: (bindable, oldValue, newValue) => 
                {
                    // Runs before the new value is stored, and only false acts, zeroing all four
                    // sides of Padding.
                    if (!(bool)newValue)
                    {
                        ((CustomButton)bindable).Padding = 0;
                    }              
                } );

        public Color TintColor
        {
            get
            { 
                return (Color)GetValue(TintColorProperty); 
            }
            set
            {
                if (TintColor != value)
                {
                    SetValue(TintColorProperty, value);
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Defaults to blue, and bindings default to two-way.
        /// </summary>
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create("TintColor", typeof(Color), typeof(CustomButton), Color.Blue, BindingMode.TwoWay);
    }
}
