/*
 * Lets a request decide asynchronously whether a response it was given has expired.
 */
using VelreBex.Server;
using System.Threading.Tasks;

namespace VelreBex.Request
{

    public interface IExpiringRequest<TResponse> : IRequest<TResponse> where TResponse : class, IResponse
    {

        Task<bool> IsExpired(TResponse response);
    }
}
