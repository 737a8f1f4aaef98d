using System;

namespace VelreBex.Helper
{
    public static class StringHelper
    {
        /// <summary>
        /// Reads "true"/"false" (any case) and "1"/"0" as written in view XML; anything else, the
        /// empty string included, throws <see cref="InvalidCastException"/>.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            switch (value?.Trim().ToLowerInvariant())
            {
                case "true":
                case "1":
                    return true;
                case "false":
                case "0":
                    return false;
                default:
                    throw new InvalidCastException($"\"{value}\" is not a boolean.");
            }
        }
    }
}
