/*
 * A request that supplies its own method, path and body string, and deserializes a JSON string
 * into its typed response.
 */
using VelreBex.Server;
using VelreBex.Server.SessionHandler;
using VelreBex.Server.User;

namespace VelreBex.Request.Report
{
    public interface IReportRequest<TResponse> : IRequest<TResponse> where TResponse : class, IResponse
    {
        #region API

        string Method { get; }

        string Path { get; }

        string GetRequestBody();

        TResponse DynamicDeserialize(string jsonstring);

        #endregion
    }
}
