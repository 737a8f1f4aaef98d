/*
 * Holds a preview bitmap and turns it into bytes and back for the binary cache. ToBinary writes
 * the image as PNG, and FromBinary decodes bytes through the bitmap loader registered with Splat's
 * Locator. StoredTimestamp starts at the UTC time the object is created.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Splat;
using VelreBex.Cache;
using VelreBex.Request;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// Preview image of an item. It is cached as the image's bytes.
    /// </summary>
    public class PreviewImage : IResponse, IBinaryCacheEntry
    {
        [JsonIgnore]
        public IBitmap Image { get; set; }

        [JsonIgnore]
        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;

        public async Task<byte[]> ToBinary()
        {
            using (var stream = new MemoryStream())
            {
                // PNG keeps every pixel, so an image read back from the cache matches the one
                // saved.
                await this.Image.Save(CompressedBitmapFormat.Png, 1f, stream).ConfigureAwait(false);
                return stream.ToArray();
            }
        }

        public async Task FromBinary(byte[] binary)
        {
            using (var stream = new MemoryStream(binary))
            {
                this.Image = await Locator.Current.GetService<IBitmapLoader>().Load(stream, null, null).ConfigureAwait(false);
            }
        }
    }
}
