/*
 * Registers the renderer for CustomPicker, which gives the native picker an empty GradientDrawable
 * as its background in place of the default one. Its stroke has zero width and a transparent
 * color, so no border or underline is drawn.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(ValsaNix.Views.Navigation.Items.Controls.CustomPicker), typeof(ValsaNix.Droid.CustomRenderers.CustomPickerRenderer))]
namespace ValsaNix.Droid.CustomRenderers
{
    using Android.Content;
    using Android.Graphics.Drawables;
    using ValsaNix.Views;
    using ValsaNix.Views.Account;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using Picker = Xamarin.Forms.Picker;
    using PickerRenderer = Xamarin.Forms.Platform.Android.PickerRenderer;

    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // The background is set only when a native control exists.
            if (this.Control != null)
            {
                var gd = new GradientDrawable();
                gd.SetStroke(0, Android.Graphics.Color.Transparent); // Border size and color
                this.Control.Background = gd;
            }
        }
    }
}
