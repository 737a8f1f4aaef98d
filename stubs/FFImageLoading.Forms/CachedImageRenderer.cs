// Stand-in for the FFImageLoading.Forms package's Android start: cached images are plain Forms images, drawn by the stock renderer.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        /// <summary>
        /// The fast-renderer choice given to <see cref="Init"/>.
        /// </summary>
        public static bool? FastRendererEnabled { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            FastRendererEnabled = enableFastRenderer;
        }
    }
}
