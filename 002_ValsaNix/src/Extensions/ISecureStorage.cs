using System.Threading.Tasks;

namespace ValsaNix.Extensions
{
    /// <summary>
    /// Storage to store secure data.
    /// WARNING: The data could be transferred into an other location.
    /// </summary>
    public interface ISecureStorage
    {
        /// <summary>
        /// Values stored here may be moved to another location, so it is not bound to the device.
        /// </summary>
        Task Set(string key, string value);

        Task<string> Get(string key);

        Task<bool> Delete(string key);
    }
}
