/*
 * Maps a backend version to its mobile API path prefix; any value other than V1 or V2 falls back
 * to the v1 path.
 */
namespace VelreBex.Server.SessionHandler
{
    public static class BackEndVersionExtension
    {
        public static string GetBackendString(this BackEndVersion backEndVersion)
        {
            switch (backEndVersion)
            {
                case BackEndVersion.V1: return "api/v1/mobile/";
                case BackEndVersion.V2: return "api/v2/mobile/";
            }
            return "api/v1/mobile/"; // default fallback
        }
    }
}
