/*
 * Decides whether to invalidate a resource, given its content state and its last load time.
 */
using VelreBex.Request;
using System;

namespace VelreBex.Resource
{
    public interface IResourceInvalidation<T> where T : class, IResponse
    {
        #region Interface

        bool InvalidateResource(ContentState<T> state, DateTime lastLoad);

        #endregion
    }
}
