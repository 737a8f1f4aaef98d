// Stand-in for the FFImageLoading.Forms package: the cached image view is a plain Forms image.
namespace FFImageLoading.Forms
{
    /// <summary>
    /// An image view; it shows its source as a Xamarin.Forms Image does.
    /// </summary>
    public class CachedImage : Xamarin.Forms.Image
    {
    }
}
