/*
 * Adds Info, Warn and Error methods to any IEnableLogger. Each passes the message, and for Error
 * also the exception, to the logger that Splat's Log() returns for that object.
 */
using System;
using Splat;

namespace ValsaNix.Extensions
{
    /// <summary>
    /// Writes to the logger of the class that logs.
    /// </summary>
    public static class EnableLoggerExtensions
    {
        public static void Info(this IEnableLogger logger, string message)
        {
            logger.Log().Info(message);
        }

        public static void Warn(this IEnableLogger logger, string message)
        {
            logger.Log().Warn(message);
        }

        public static void Error(this IEnableLogger logger, Exception exception, string message)
        {
            logger.Log().Error(exception, message);
        }
    }
}
