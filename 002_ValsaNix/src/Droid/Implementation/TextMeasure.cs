/*
 * Measures the pixel size of a string by laying it out in an offscreen TextView with no size
 * limit. The font family, when set, picks the typeface; otherwise the default one is used.
 */
[assembly: Xamarin.Forms.Dependency(typeof(ValsaNix.Droid.Implementation.TextMeasure))]
namespace ValsaNix.Droid.Implementation
{
    using Android.App;
    using Android.Graphics;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using ValsaNix.Extensions;
    using Xamarin.Forms;
    using Application = Android.App.Application;
    using Size = Xamarin.Forms.Size;
    using View = Android.Views.View;

    public class TextMeasure : ITextMeasure
    {
        public Size Mesaure(string text, Font font)
        {
            var typeface = Typeface.Default;

            if (font.FontFamily != null)
            {
                typeface = Typeface.Create(font.FontFamily, TypefaceStyle.Normal);
            }

            // you can use any context you want
            var textView = new TextView(Application.Context)
            {
                Typeface = typeface
            };

            textView.SetText(text, TextView.BufferType.Normal);
            // Px means the size is not scaled by screen density, so a FontSize of 14 gives text 14
            // pixels high.
            textView.SetTextSize(ComplexUnitType.Px, (float)font.FontSize);

            // Unspecified specs let the view take its natural size, so text wraps only at its own
            // line breaks.
            var widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            var heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            textView.Measure(widthMeasureSpec, heightMeasureSpec);

            return new Size(textView.MeasuredWidth, textView.MeasuredHeight);
        }
    }
}
