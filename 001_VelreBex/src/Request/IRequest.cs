/*
 * Base contract for typed requests: a request asynchronously processes its response, receiving an
 * IServer alongside it.
 */
using VelreBex.Server;
using System.Threading.Tasks;

namespace VelreBex.Request
{

    public interface IRequest<in TResponse> where TResponse : class, IResponse
    {
        #region Interface

        Task ProcessResponse(TResponse response, IServer server);

        #endregion
    }
}
