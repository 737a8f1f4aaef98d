namespace ValsaNix.Droid.Log
{
    using System;
    using System.IO;
    using Splat;

    /// <summary>
    /// A Splat logger that hands what the app logs through this.Log() on to NLog, whose messages go
    /// to a file of the day in the log folder.
    /// </summary>
    public class NLogLogger : ILogger
    {
        private readonly NLog.Logger logger;

        public NLogLogger(NLog.Logger logger)
        {
            this.logger = logger;
        }

        public LogLevel Level => LogLevel.Debug;

        /// <summary>
        /// Sends NLog's messages to a file of the day in the folder and lets every class's
        /// this.Log() write through NLog under the class's name.
        /// </summary>
        public static void Register(string folder)
        {
            var configuration = new NLog.Config.LoggingConfiguration();
            configuration.AddRuleForAllLevels(new NLog.Targets.FileTarget("file") { FileName = Path.Combine(folder, "${shortdate}.txt") });
            NLog.LogManager.Configuration = configuration;
            Locator.CurrentMutable.RegisterConstant<ILogManager>(new FuncLogManager(type => new WrappingFullLogger(new NLogLogger(NLog.LogManager.GetLogger(type.FullName)))));
        }

        public void Write(string message, LogLevel logLevel)
        {
            this.logger.Log(ToNLogLevel(logLevel), message);
        }

        public void Write(Exception exception, string message, LogLevel logLevel)
        {
            this.logger.Log(ToNLogLevel(logLevel), exception, message);
        }

        public void Write(string message, Type type, LogLevel logLevel)
        {
            this.Write(message, logLevel);
        }

        public void Write(Exception exception, string message, Type type, LogLevel logLevel)
        {
            this.Write(exception, message, logLevel);
        }

        /// <summary>
        /// Splat's levels Debug to Fatal have NLog's ordinals.
        /// </summary>
        private static NLog.LogLevel ToNLogLevel(LogLevel logLevel)
        {
            return NLog.LogLevel.FromOrdinal((int)logLevel);
        }
    }
}
