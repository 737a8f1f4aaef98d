/*
 * A user that also carries a settable SAML response string.
 */
namespace VelreBex.Server.User
{
    public interface ISamlUser : IUser
    {
        string SamlResponse { get; set; }
    }
}
