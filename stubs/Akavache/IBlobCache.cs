// Replacement of the Akavache package: the blob cache interfaces the code calls.
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Akavache
{
    /// <summary>
    /// A store of byte blobs under string keys. Every operation runs on the cache's scheduler and
    /// answers through the returned observable; reading a missing key fails with
    /// <see cref="KeyNotFoundException"/>.
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>
        /// Stores the data under the key, replacing an entry with the same key. The type name marks
        /// entries written by <see cref="JsonSerializationMixin.InsertObject{T}"/>.
        /// </summary>
        IObservable<Unit> Insert(string key, byte[] data, string typeName = null);

        /// <summary>
        /// Reads the data stored under the key.
        /// </summary>
        IObservable<byte[]> Get(string key);

        /// <summary>
        /// Reads the data of every entry stored with the given type name.
        /// </summary>
        IObservable<IEnumerable<byte[]>> GetAllOfType(string typeName);

        /// <summary>
        /// The time the entry under the key was written, or null when there is no such entry.
        /// </summary>
        IObservable<DateTimeOffset?> GetCreatedAt(string key);

        /// <summary>
        /// Removes the entry under the key; a missing key is no error.
        /// </summary>
        IObservable<Unit> Invalidate(string key);

        /// <summary>
        /// Removes every entry.
        /// </summary>
        IObservable<Unit> InvalidateAll();

        /// <summary>
        /// Completes once the writes requested before it are stored.
        /// </summary>
        IObservable<Unit> Flush();
    }

    /// <summary>
    /// A blob cache meant for secrets.
    /// </summary>
    public interface ISecureBlobCache : IBlobCache
    {
    }

    /// <summary>
    /// Encrypts the blobs a cache writes and decrypts those it reads.
    /// </summary>
    public interface IEncryptionProvider
    {
        IObservable<byte[]> EncryptBlock(byte[] block);

        IObservable<byte[]> DecryptBlock(byte[] block);
    }
}
