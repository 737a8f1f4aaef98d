/*
 * Reports the app version as major, minor and revision numbers, plus a string.
 */
namespace VelreBex.Helper
{
    public interface IVersionService
    {
        int MajorVersion { get; }

        int MinorVersion { get; }

        int Revision { get; }

        string VersionString { get; }
    }
}
