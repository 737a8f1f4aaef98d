/*
 * Points the log viewer at a logs folder under the app's local data folder and lists the files
 * directly in it.
 */
namespace ValsaNix.Droid.Log
{
    using System;
    using System.IO;
    using ValsaNix.ViewModels.Log;

    public class LogSource : ILogSource
    {
        private readonly string logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/logs";

        /// <summary>
        /// The folder the log files are read from.
        /// </summary>
        public string LogPath => this.logPath;

        public bool AreLogsAvailable()
        {
            return Directory.Exists(this.logPath);
        }

        public String[] GetFilePaths()
        {
            // Directory.GetFiles throws if the folder is missing, so AreLogsAvailable should be
            // checked first.
            return Directory.GetFiles(this.logPath);
        }
    }
}
