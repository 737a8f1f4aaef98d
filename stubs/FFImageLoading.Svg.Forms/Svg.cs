// Stand-in for the FFImageLoading.Svg.Forms package: SVG images as plain Forms images and image
// sources (nothing renders SVG on this machine).
using System.IO;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// An image view for SVG sources; it shows its source as a Xamarin.Forms Image does.
    /// </summary>
    public class SvgCachedImage : CachedImage
    {
    }

    /// <summary>
    /// An image source whose stream is the SVG document's text in UTF-8.
    /// </summary>
    public class SvgImageSource : StreamImageSource
    {
        public SvgImageSource(string svg)
        {
            this.Svg = svg;
            this.Stream = cancellationToken => Task.FromResult<Stream>(new MemoryStream(Encoding.UTF8.GetBytes(svg)));
        }

        /// <summary>
        /// The SVG document.
        /// </summary>
        public string Svg { get; }

        public static SvgImageSource FromSvgString(string svg)
        {
            return new SvgImageSource(svg);
        }
    }
}
