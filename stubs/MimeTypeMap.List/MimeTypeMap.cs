// Replacement of the MimeTypeMap.List package: MIME type lookups, handed on to MimeTypesMap.
using System.Collections.Generic;
using HeyRed.Mime;

namespace MimeTypeMap.List
{
    /// <summary>
    /// Maps MIME types to file extensions.
    /// </summary>
    public static class MimeTypeMap
    {
        /// <summary>
        /// The extensions (without the dot) for the MIME type; none for a type that is not known.
        /// </summary>
        public static IEnumerable<string> GetExtension(string mimeType)
        {
            var extension = MimeTypesMap.GetExtension(mimeType);
            // MimeTypesMap answers "bin" for a type it does not know; only
            // application/octet-stream really has that extension.
            if (extension != "bin" || mimeType == "application/octet-stream")
            {
                yield return extension;
            }
        }
    }
}
