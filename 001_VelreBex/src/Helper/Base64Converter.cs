using System;
using System.Text;

namespace VelreBex.Helper
{
    /// <summary>
    /// Base64 of UTF-8 text, the form in which view XML travels to and from the server.
    /// </summary>
    public static class Base64Converter
    {
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        public static string FromBase64(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
