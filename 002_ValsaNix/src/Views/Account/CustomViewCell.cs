using Xamarin.Forms;

namespace ValsaNix.Views.Account
{
    /// <summary>
    /// A view cell whose tap highlight and disclosure indicator can be switched per cell; the
    /// platform renderers read both.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
        public static readonly BindableProperty AllowHighlightProperty =
            BindableProperty.Create(nameof(AllowHighlight), typeof(bool), typeof(CustomViewCell), true);

        public static readonly BindableProperty ShowsIndicatorProperty =
            BindableProperty.Create(nameof(ShowsIndicator), typeof(bool), typeof(CustomViewCell), false);

        /// <summary>
        /// Gets or sets a value indicating whether the cell is highlighted when tapped.
        /// </summary>
        public bool AllowHighlight
        {
            get => (bool)GetValue(AllowHighlightProperty);
            set => SetValue(AllowHighlightProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cell shows a disclosure indicator.
        /// </summary>
        public bool ShowsIndicator
        {
            get => (bool)GetValue(ShowsIndicatorProperty);
            set => SetValue(ShowsIndicatorProperty, value);
        }
    }
}
