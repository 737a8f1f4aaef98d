/*
 * A user that also holds a settable username and password.
 */
namespace VelreBex.Server.User
{
    public interface IZalvonixUser : IUser
    {
        string Username { get; set; }
        string Password { get; set; }
    }
}
