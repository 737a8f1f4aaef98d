/*
 * Extends the cache encryption contract with a settable password used for key derivation.
 */
using Akavache;

namespace VelreBex.Cache.EncryptionProvider
{
    public interface IPasswordProtectedEncryptionProvider : IEncryptionProvider
    {
        string Password { get; set; }
    }
}
