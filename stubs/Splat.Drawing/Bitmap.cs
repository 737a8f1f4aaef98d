// Replacement of the Splat.Drawing package: bitmaps that hold the encoded image bytes.
using System.IO;
using System.Threading.Tasks;

namespace Splat
{
    /// <summary>
    /// The encodings a bitmap can be saved in.
    /// </summary>
    public enum CompressedBitmapFormat
    {
        Png,
        Jpeg,
    }

    /// <summary>
    /// An image.
    /// </summary>
    public interface IBitmap
    {
        /// <summary>
        /// Writes the image to the stream.
        /// </summary>
        Task Save(CompressedBitmapFormat format, float quality, Stream target);
    }

    /// <summary>
    /// Reads images from streams.
    /// </summary>
    public interface IBitmapLoader
    {
        /// <summary>
        /// Reads the image in the stream; null sizes keep the image's own size.
        /// </summary>
        Task<IBitmap> Load(Stream sourceStream, float? desiredWidth, float? desiredHeight);
    }

    /// <summary>
    /// Loads images as the encoded bytes they were read from. Nothing is decoded on this machine,
    /// so the desired size is not applied and saving writes the bytes in the encoding they came
    /// in, whatever format is asked for. Register it as the <see cref="IBitmapLoader"/> service.
    /// </summary>
    public class PlatformBitmapLoader : IBitmapLoader
    {
        public async Task<IBitmap> Load(Stream sourceStream, float? desiredWidth, float? desiredHeight)
        {
            using (var buffer = new MemoryStream())
            {
                await sourceStream.CopyToAsync(buffer).ConfigureAwait(false);
                return new EncodedBitmap(buffer.ToArray());
            }
        }

        private class EncodedBitmap : IBitmap
        {
            private readonly byte[] data;

            public EncodedBitmap(byte[] data)
            {
                this.data = data;
            }

            public Task Save(CompressedBitmapFormat format, float quality, Stream target)
            {
                return target.WriteAsync(this.data, 0, this.data.Length);
            }
        }
    }
}
