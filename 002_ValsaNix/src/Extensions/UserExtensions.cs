/*
 * Builds the server user for a stored account. SAML accounts become a SamlUser directly. Other
 * accounts must first pass the authorize callback and then become a ZalvonixUser carrying the
 * username and password.
 */
using System;
using System.Threading.Tasks;
using VelreBex.Server.User;
using ValsaNix.Models.Account;

namespace ValsaNix.Extensions
{
    public static class UserExtensions
    {
        public static async Task<IUser> CreateUser(this Account account, string rootId, Func<Task<bool>> authorize)
        {
            IUser user;
            // The SAML path never invokes authorize, and it uses the account password as the
            // encryption key.
            if (account.IsSaml)
                user = new SamlUser()
                {
                    Uri = new Uri(account.Url),
                    Identifier = account.Identifier,
                    RootId = rootId,
                    EncryptionKey = account.Password
                };
            else
            {
                // A false result throws OperationCanceledException before any user is built.
                if (!await authorize())
                    throw new OperationCanceledException();

                // The Url is parsed into a Uri on both paths, and a malformed Url makes that
                // constructor throw out of this method.
                user = new ZalvonixUser()
                {
                    Username = account.UserName,
                    Password = account.Password,
                    Uri = new Uri(account.Url),
                    Identifier = account.Identifier,
                    RootId = rootId
                };
            }

            return user;
        }
    }
}
