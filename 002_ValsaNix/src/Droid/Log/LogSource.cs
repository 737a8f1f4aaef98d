namespace ValsaNix.Droid.Log
{
    using System;
    using System.IO;
    using ValsaNix.ViewModels.Log;

    public class LogSource : ILogSource
    {
        private readonly string logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/logs";

        public bool AreLogsAvailable()
        {
            return Directory.Exists(this.logPath);
        }

        public String[] GetFilePaths()
        {
            return Directory.GetFiles(this.logPath);
        }
    }
}
