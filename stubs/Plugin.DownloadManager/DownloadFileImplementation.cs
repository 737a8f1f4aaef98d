// Replacement of the Plugin.DownloadManager package: the download file a manager fills in.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager
{
    /// <summary>
    /// A download whose state the manager sets; every change raises PropertyChanged.
    /// </summary>
    public class DownloadFileImplementation : IDownloadFile
    {
        private DownloadFileStatus status = DownloadFileStatus.INITIALIZED;

        private string statusDetails;

        private float totalBytesExpected;

        private float totalBytesWritten;

        public DownloadFileImplementation(string url, IDictionary<string, string> headers)
        {
            this.Url = url;
            this.Headers = headers;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Url { get; }

        public IDictionary<string, string> Headers { get; }

        public DownloadFileStatus Status
        {
            get => this.status;
            set => this.Set(ref this.status, value);
        }

        public string StatusDetails
        {
            get => this.statusDetails;
            set => this.Set(ref this.statusDetails, value);
        }

        public float TotalBytesExpected
        {
            get => this.totalBytesExpected;
            set => this.Set(ref this.totalBytesExpected, value);
        }

        public float TotalBytesWritten
        {
            get => this.totalBytesWritten;
            set => this.Set(ref this.totalBytesWritten, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
