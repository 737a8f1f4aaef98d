/*
 * Gets a SAML response token for a SAML user and dismisses the SAML view model.
 */
using VelreBex.Server.User;
using System.Threading.Tasks;

namespace VelreBex.Server
{
    public interface ISamlService
    {
        /// <returns>The token recieved.</returns>
        Task<string> GetSamlResponse(ISamlUser user);
        Task DismissSamlViewModel();
    }
}
