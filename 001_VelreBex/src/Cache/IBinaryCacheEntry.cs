/*
 * Converts an entry to bytes and loads its state back from bytes.
 */
using System.Threading.Tasks;

namespace VelreBex.Cache
{
    public interface IBinaryCacheEntry
    {
        Task<byte[]> ToBinary();
        Task FromBinary(byte[] binary);
    }
}
