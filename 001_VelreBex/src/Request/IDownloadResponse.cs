using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System;

namespace VelreBex.Request
{
    /// <summary>
    /// A IResponse created from an IDownloadRequest. It bundles the DownloadFile (all the information about the download)
    /// with a FilePath string.If a FilePath is provided it must be a api-impl specific url as the app does not know
    /// anything about the filesystem used. This api provides a FilePath for all Requests of this type running on the
    /// .NETStandard Mono layer and UWP, while the iOS and Android Apps need to provide it themselves.
    /// The File Location is on IDownload.DownloadPath, which will not be valid after App restart and must be stored with
    /// Download ID's in the Settings.
    /// </summary>
    public interface IDownloadResponse : IResponse
    {
        #region Interface

        /// <summary>
        /// The download record itself; its DownloadPath is not valid after an app restart, so keep
        /// the download IDs in the settings.
        /// </summary>
        IDownloadFile DownloadFile { get; set; }
        /// <summary>
        /// Left for the iOS and Android apps to fill in themselves; the Mono layer and UWP provide
        /// it.
        /// </summary>
        String FilePath { get; set; }
        /* You cannot store FullPath, because the UUID is not stable between installations, instead find it everytime
           anew from the DownloadManager */
        String FullPath { get; }

        #endregion
    }
}
