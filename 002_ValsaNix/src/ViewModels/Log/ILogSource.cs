/*
 * Reports whether log files exist and returns their paths as an array.
 */
namespace ValsaNix.ViewModels.Log
{
    public interface ILogSource
    {
        bool AreLogsAvailable();
        string[] GetFilePaths();
    }
}
