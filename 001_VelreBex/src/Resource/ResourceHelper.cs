/*
 * Reloads a resource and then returns its content, throwing the stored exception when the load
 * failed.
 */
using System.Threading.Tasks;
using VelreBex.Request;

namespace VelreBex.Resource
{
    public static class ResourceHelper
    {
        public static async Task<T> Fetch<T>(this IResource<T> resource, bool force = false) where T : class, IResponse
        {
            await ((IAbstractResource) resource).Reload(force);
            
            switch (resource.ContentState.State)
            {
                case State.Finished: return resource.ContentState.Content;
                case State.Failed: throw resource.ContentState.Exception;
                // In any other state, such as Loading, the current content is returned, which may
                // be null.
                default:
                    return resource.ContentState.Content;
            }
        }
    }
}
