/*
 * Registers the renderer for BorderlessEntry, which removes the native text field's background and
 * with it the underline, aligns text to the start and uses a monospace typeface.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using ValsaNix.Views;
using ValsaNix.Views.Account;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(BorderlessEntry), typeof(ValsaNix.Droid.CustomRenderers.BorderlessEntryRenderer))]
namespace ValsaNix.Droid.CustomRenderers
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        public BorderlessEntryRenderer(Context context) : base(context)
        {
            this.AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Styling is applied only when the renderer first gets an element, not when it moves
            // from one element to another.
            if (e.OldElement == null)
            {
                this.Control.Background = null;
                this.Control.TextAlignment = Android.Views.TextAlignment.ViewStart;
                this.Control.Typeface = Android.Graphics.Typeface.Monospace;
            }
        }
    }
}
