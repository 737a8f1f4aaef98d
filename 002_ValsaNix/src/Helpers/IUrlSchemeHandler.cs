/*
 * Processes an incoming URI string asynchronously and returns a task to await.
 */
using System.Threading.Tasks;

namespace ValsaNix.Helpers
{
    public interface IUrlSchemeHandler
    {
        Task Handle(string uri);
    }
}
