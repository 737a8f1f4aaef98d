/*
 * Saves and loads response objects by string key, and exposes settable password and storage path
 * properties.
 */
using System.Threading.Tasks;
using VelreBex.Request;

namespace VelreBex.Cache.Handler
{
    public interface ICacheHandler
    {
        string Password { get; set; }

        string Path { get; set; }

        Task Save<TResponse>(TResponse response, string key) where TResponse : class, IResponse;

        Task<TResponse> Load<TResponse>(string key) where TResponse : class, IResponse;

        Task ClearCache();
    }
}
