using System;

namespace VelreBex.Helper
{
    public static class UriExtensions
    {
        /// <summary>
        /// Path and query of the Uri, to be joined to the server's Uri. Unlike Uri.PathAndQuery it
        /// does not throw for a relative Uri, which is returned as written.
        /// </summary>
        public static string SavePathAndQuery(this Uri uri)
        {
            return uri.IsAbsoluteUri ? uri.PathAndQuery : uri.OriginalString;
        }
    }
}
