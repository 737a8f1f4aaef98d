/*
 * Gives out a resource for a cache request, holds an array of servers, and can reload everything.
 */
using VelreBex.Request;
using VelreBex.Server;

namespace VelreBex.Resource
{
    public interface IResourceContainer
    {
        #region Interface

        IServer[] Servers { get; set; }

        IResource<T> GetResource<T>(ICacheRequest<T> request) where T : class, IResponse;

        void ReloadAll();

        #endregion
    }
}
