/*
 * Declares a request that carries a method string and a fallback response, and extends the generic
 * request contract.
 */
using VelreBex.Exception.Cache;
using VelreBex.Server;
using VelreBex.Server.SessionHandler;
using VelreBex.Server.User;
using System;

namespace VelreBex.Request
{
    public interface IApiRequest<TResponse> : IRequest<TResponse> where TResponse : class, IResponse
    {
        #region Interface

        String Method { get; }
        TResponse EmptyResponseFallback { get; }

        #endregion

    }
}
