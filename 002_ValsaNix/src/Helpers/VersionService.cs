using VelreBex.Helper;

namespace ValsaNix.Helpers
{
    /// <summary>
    /// The version of the app, read from its assembly: major, minor and the third part as revision.
    /// </summary>
    public class VersionService : IVersionService
    {
        private readonly System.Version version = typeof(VersionService).Assembly.GetName().Version;

        public int MajorVersion => this.version.Major;

        public int MinorVersion => this.version.Minor;

        public int Revision => this.version.Build;

        public string VersionString => $"{MajorVersion}.{MinorVersion}.{Revision}";
    }
}
