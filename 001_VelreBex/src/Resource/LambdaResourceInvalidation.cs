/*
 * Adapts a delegate over the current content state and the last load time to the invalidation
 * interface, with InvalidateResource returning the delegate's answer.
 */
using System;
using VelreBex.Request;

namespace VelreBex.Resource
{
    public class LambdaResourceInvalidation<T> : IResourceInvalidation<T> where T : class, IResponse
    {
        private readonly Func<ContentState<T>, DateTime, bool> lambda;

        public LambdaResourceInvalidation(Func<ContentState<T>, DateTime, bool> lamdba)
        {
            this.lambda = lamdba;
        }

        public bool InvalidateResource(ContentState<T> state, DateTime lastLoad)
        {
            return lambda(state, lastLoad);
        }
    }
}
