/*
 * Holds the backend's version numbers, set once in the constructor and joined by ToString.
 */
namespace VelreBex.Model
{
    /// <summary>
    /// Version of the backend, e.g. 2021.1 revision "123".
    /// </summary>
    public class Version
    {
        public Version(int major, int minor, string revision)
        {
            this.Major = major;
            this.Minor = minor;
            this.Revision = revision;
        }

        public int Major { get; }

        public int Minor { get; }

        /// <summary>
        /// Revision is kept as text, not as a number, so it holds whatever string the caller
        /// passes.
        /// </summary>
        public string Revision { get; }

        /// <summary>
        /// "major.minor.revision", e.g. "2021.1.123".
        /// </summary>
        public override string ToString()
        {
            return $"{this.Major}.{this.Minor}.{this.Revision}";
        }
    }
}
