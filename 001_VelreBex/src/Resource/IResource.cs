/*
 * A resource exposes its current ContentState and an assignable request, and raises OnChange with
 * ContentState updates.
 */
using VelreBex.Request;
using System;

namespace VelreBex.Resource
{
    public interface IResource<T> : IAbstractResource where T : class, IResponse
    {
        #region Interface

        ContentState<T> ContentState { get; }
        IRequest<T> Request { get; set; }

        event EventHandler<ContentState<T>.Update> OnChange;

        #endregion

    }
}
