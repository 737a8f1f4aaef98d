/*
 * Tints the image of a CustomButton with its TintColor on Android. The tint is applied when the
 * element is attached. It is applied again whenever the tint color or the image source changes.
 */
using Android.Content;
using ValsaNix.Droid.CustomRenderers;
using ValsaNix.Views.Navigation.Items.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomButton), typeof(CustomButtonRenderer))]
namespace ValsaNix.Droid.CustomRenderers
{
    public class CustomButtonRenderer : Xamarin.Forms.Platform.Android.ImageButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.ImageButton> e)
        {
            base.OnElementChanged(e);
            SetTint();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // A new image source also triggers SetTint, so the current tint is set again after the
            // image is replaced.
            if (e.PropertyName == CustomButton.TintColorProperty.PropertyName || e.PropertyName == Xamarin.Forms.ImageButton.SourceProperty.PropertyName)
            {
                SetTint();
            }
        }

        void SetTint()
        {
            if (Element != null)
            {
                // A transparent TintColor means no tint: any existing filter is cleared and no new
                // one is set.
                if (((CustomButton)Element).TintColor.Equals(Xamarin.Forms.Color.Transparent))
                {
                    if (ColorFilter != null) { ClearColorFilter(); }
                }
                else
                {
                    // SrcAtop paints the tint color only over the non-transparent pixels of the
                    // image, so the icon keeps its shape.
                    var porterDuffColorFilter = new Android.Graphics.PorterDuffColorFilter(((CustomButton)Element).TintColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcAtop);
                    SetColorFilter(porterDuffColorFilter);
                }
            }
        }
    }
}
