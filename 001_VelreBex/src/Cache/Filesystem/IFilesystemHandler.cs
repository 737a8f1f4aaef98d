/*
 * Resolves file paths for downloads by filename and for each user's database.
 */
using VelreBex.Server.User;

namespace VelreBex.Cache.Filesystem
{
    public interface IFilesystemHandler
    {
        string GetDownloadPath(string filename);
        string GetDatabasePath(IUser user);
    }
}
