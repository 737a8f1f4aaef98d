/*
 * Encrypts and decrypts Akavache cache blocks with AES-CBC and PKCS7 padding, using a 256-bit key
 * derived from Password and a fixed salt. Each call wraps the work in Observable.Start, which
 * emits the single result from a scheduler. Because the key is derived again on every call, a
 * Password change affects only the blocks processed after it.
 */
using System;
using System.Reactive.Linq;
using VelreBex.Exception.Cache;
using PCLCrypto;

namespace VelreBex.Cache.EncryptionProvider
{
    public sealed class PasswordProtectedEncryptionProvider : IPasswordProtectedEncryptionProvider
    {
        /// <summary>
        /// Iteration count for key derivation. Changing it, the salt or the password yields a
        /// different key, so blocks that are already cached stop decrypting.
        /// </summary>
        private const int MinIterationCount = 2048;

        private static readonly byte[] Salt = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };

        public string Password { get; set; }

        public IObservable<byte[]> DecryptBlock(byte[] block)
        {
            return Observable.Start(() => DecryptAes(block, Password, Salt));
        }

        public IObservable<byte[]> EncryptBlock(byte[] block)
        {

            return Observable.Start(() => EncryptAes(block, Password, Salt));
        }

        /// <summary>
        /// The default of 32 bytes gives an AES-256 key. Identical inputs always derive the same
        /// key, which is what lets a later decrypt match an earlier encrypt.
        /// </summary>
        private byte[] CreateDerivedKey(string password, byte[] salt, int keyLengthInBytes = 32)
        {
            var encodedPassword = NetFxCrypto.DeriveBytes.GetBytes(
                password,
                salt,
                MinIterationCount,
                keyLengthInBytes);
            return encodedPassword;
        }

        private byte[] EncryptAes(byte[] data, string password, byte[] salt)
        {
            var derivedKey = CreateDerivedKey(password, salt);

            var encryption = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            var encryptingKey = encryption.CreateSymmetricKey(derivedKey);
            try
            {
                var encryptedData = WinRTCrypto.CryptographicEngine.Encrypt(encryptingKey, data);
                return encryptedData;
            }
            catch (System.Exception e)
            {
                // Any encryption failure is reported with the WrongPassword reason, the same
                // reason decryption uses.
                throw new CacheException(CacheException.ErrorReason.WrongPassword, e);
            }
        }

        private byte[] DecryptAes(byte[] data, string password, byte[] salt)
        {
            var derivedKey = CreateDerivedKey(password, salt);

            var decryption = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            var decryptingKey = decryption.CreateSymmetricKey(derivedKey);
            try
            {
                var decryptedData = WinRTCrypto.CryptographicEngine.Decrypt(decryptingKey, data);
                return decryptedData;
            }
            catch (System.Exception e)
            {
                // With a wrong key, CBC decryption usually yields invalid PKCS7 padding and
                // throws, which surfaces here as WrongPassword with the original exception kept as
                // the inner one.
                throw new CacheException(CacheException.ErrorReason.WrongPassword, e);
            }
        }
    }
}
