// Replacement of the Plugin.DownloadManager package: the download abstractions the code calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Plugin.DownloadManager.Abstractions
{
    /// <summary>
    /// The stages of a download.
    /// </summary>
    public enum DownloadFileStatus
    {
        INITIALIZED,
        PENDING,
        RUNNING,
        PAUSED,
        COMPLETED,
        CANCELED,
        FAILED,
    }

    /// <summary>
    /// One file to download; property changes report its progress.
    /// </summary>
    public interface IDownloadFile : INotifyPropertyChanged
    {
        string Url { get; }

        IDictionary<string, string> Headers { get; }

        DownloadFileStatus Status { get; }
    }

    /// <summary>
    /// Creates downloads, starts them and keeps the running ones in its queue.
    /// </summary>
    public interface IDownloadManager
    {
        IEnumerable<IDownloadFile> Queue { get; }

        /// <summary>
        /// Gives the path a download is written to.
        /// </summary>
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        IDownloadFile CreateDownloadFile(string url, IDictionary<string, string> headers);

        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}
