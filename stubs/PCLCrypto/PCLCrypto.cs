// Replacement of the PCLCrypto package: key derivation and AES, handed on to
// System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    /// <summary>
    /// The symmetric algorithms that can be opened.
    /// </summary>
    public enum SymmetricAlgorithm
    {
        /// <summary>
        /// AES in CBC mode with PKCS#7 padding.
        /// </summary>
        AesCbcPkcs7,
    }

    /// <summary>
    /// A key for a symmetric algorithm.
    /// </summary>
    public interface ICryptographicKey
    {
    }

    /// <summary>
    /// Makes keys for one symmetric algorithm.
    /// </summary>
    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    /// <summary>
    /// Password-based key derivation (PBKDF2).
    /// </summary>
    public class DeriveBytes
    {
        public byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                return pbkdf2.GetBytes(countBytes);
            }
        }
    }

    /// <summary>
    /// Opens symmetric algorithms by name.
    /// </summary>
    public class SymmetricKeyAlgorithmProvider
    {
        public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
        {
            return new AesCbcPkcs7Provider();
        }
    }

    /// <summary>
    /// Encrypts and decrypts with a symmetric key. Without an initialization vector a block of
    /// zeros is used, so decrypting with the same key is the inverse of encrypting.
    /// </summary>
    public class CryptographicEngine
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data)
        {
            using (var aes = ((AesKey)key).Create())
            using (var encryptor = aes.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data)
        {
            using (var aes = ((AesKey)key).Create())
            using (var decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }

    /// <summary>
    /// The entry point for the algorithms of the .NET Framework kind.
    /// </summary>
    public static class NetFxCrypto
    {
        public static DeriveBytes DeriveBytes { get; } = new DeriveBytes();
    }

    /// <summary>
    /// The entry point for the algorithms of the WinRT kind.
    /// </summary>
    public static class WinRTCrypto
    {
        public static SymmetricKeyAlgorithmProvider SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProvider();

        public static CryptographicEngine CryptographicEngine { get; } = new CryptographicEngine();
    }

    internal class AesCbcPkcs7Provider : ISymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            return new AesKey(keyMaterial);
        }
    }

    internal class AesKey : ICryptographicKey
    {
        private readonly byte[] keyMaterial;

        public AesKey(byte[] keyMaterial)
        {
            this.keyMaterial = keyMaterial;
        }

        public Aes Create()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = this.keyMaterial;
            aes.IV = new byte[aes.BlockSize / 8];
            return aes;
        }
    }
}
