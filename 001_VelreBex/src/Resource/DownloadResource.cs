using System.ComponentModel;
using VelreBex.Exception.Session;
using VelreBex.Request;
using Plugin.DownloadManager.Abstractions;
using Splat;

namespace VelreBex.Resource
{
    /// <summary>
    /// A Resource holding a downloaded IDownloadFile instead of T.
    /// It is not safe to have multiple DownloadResources for the same T to avoid parallel downloads of the same file.
    /// This is because the ResourceContainer returns the same DownloadResource if IsEqual(Request) but not IsEqual(Server).
    /// If the downloaded file is available on all servers we are fine.
    /// So if the file is only available on some servers then only use one resource for one set of servers or e.g.
    /// ensure the resource is always reloaded on the correct server and only when the correct server is reachable.
    /// </summary>
    /// <typeparam name="T">The response event type of the request</typeparam>
    public class DownloadResource<T> : Resource<T> where T : class, IDownloadResponse
    {
        public override ContentState<T> ContentState
        {
            get => base.ContentState;
            protected set
            {
                // Detach from the previous file first so an old download never pushes its status
                // into this resource.
                var oldDownloadFile = ContentState.Content?.DownloadFile;
                if (oldDownloadFile != null)
                    oldDownloadFile.PropertyChanged -= DownloadStateChanged;

                // A finished response that has a file is not final yet. Its state comes from the
                // file's download status.
                if (value.State == State.Finished && value.Content?.DownloadFile != null)
                    SyncState(value);
                else
                    base.ContentState = value;

                // Subscribe after assigning so the handler reads the new ContentState.
                var downloadFile = value.Content?.DownloadFile;
                if (downloadFile != null)
                    downloadFile.PropertyChanged += DownloadStateChanged;
            }
        }

        /// <summary>
        ///     When the state of the DownloadFile changes we map this state to resource state
        /// </summary>
        private void DownloadStateChanged(object sender, PropertyChangedEventArgs args)
        {
            // Re-maps the current state whenever any property of the file changes.
            SyncState(ContentState);
        }

        private void SyncState(ContentState<T> state)
        {
            try
            {
                var downloadFile = state.Content.DownloadFile;
                if (downloadFile == null) return; // the content is never null but this is the safest option
                // FAILED and CANCELED map to Failed with a RequestException, waiting or running
                // statuses map to Loading, and COMPLETED maps to Finished.
                switch (downloadFile.Status)
                {
                    case DownloadFileStatus.FAILED:
                        base.ContentState = new ContentState<T>
                        {
                            Content = state.Content,
                            State = State.Failed,
                            Exception = new RequestException(RequestException.ErrorReason.Unknown)
                        };
                        break;

                    case DownloadFileStatus.CANCELED:
                        base.ContentState = new ContentState<T>
                        {
                            Content = state.Content,
                            State = State.Failed,
                            Exception = new RequestException(RequestException.ErrorReason.Cancelled)
                        };
                        break;

                    case DownloadFileStatus.PENDING:
                    case DownloadFileStatus.PAUSED:
                    case DownloadFileStatus.RUNNING:
                    case DownloadFileStatus.INITIALIZED:
                        // Goes through the overriding setter, which unsubscribes and resubscribes
                        // the same file, so only one handler stays attached. Because State is
                        // Loading, this does not recurse into SyncState.
                        ContentState = state.SetState(State.Loading);
                        break;

                    case DownloadFileStatus.COMPLETED:
                        // A fresh state drops IsInvalidated and IsUserInitiated.
                        base.ContentState = new ContentState<T>
                        {
                            Content = state.Content,
                            State = State.Finished,
                            Exception = null
                        };
                        break;
                    default:
                        base.ContentState = state;
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Logged and swallowed because this also runs inside the file's PropertyChanged
                // handler.
                this.Log().Warn(e);
            }
        }
    }
}
