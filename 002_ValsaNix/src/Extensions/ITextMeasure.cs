/*
 * Platform service that returns the size a text string takes in a given Xamarin.Forms font.
 */
using Xamarin.Forms;

namespace ValsaNix.Extensions
{
    public interface ITextMeasure
    {
        Size Mesaure(string text, Font font);
    }
}
