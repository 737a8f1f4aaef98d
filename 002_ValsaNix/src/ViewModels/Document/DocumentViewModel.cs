/*
 * Shows a document in a web view, by URL or by a download. Setting Document starts loading:
 * shortcut and HTML documents use their own Url, and others are requested through
 * Server.ResourceContainer. Once that download finishes, Url points at the local file and
 * ReloadWebView is run on the main thread. The web view reports through DidNavigate, which clears
 * IsLoading and shows an alert on failure. Server must be set before a downloadable Document is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Resource;
using VelreBex.Resx;
using VelreBex.Server;
using ValsaNix.Navigation;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Document
{
    /// <summary>
    /// View model for the document.
    /// </summary>
    public sealed class DocumentViewModel : IDisposable, ISplitNavigationModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewModel"/> class.
        /// </summary>
        public DocumentViewModel()
        {
            // DidNavigate is fixed here and read-only, so each navigation report clears the
            // loading flag, whatever its result.
            DidNavigate = async result =>
            {
                IsLoading = false;

                // Results other than Success and Failure only clear IsLoading.
                switch (result)
                {
                    case WebNavigationResult.Success:
                        // do nothing
                        break;
                    case WebNavigationResult.Failure:
                        // The dialog service is looked up through Splat's Locator each time a
                        // failure is reported.
                        await Locator.Current.GetService<IUserDialogs>().AlertAsync(AppResources.Document_LoadingError, AppResources.Document_LoadingError_Title);
                        break;
                }
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SplitNavigationType SplitNavigationType { get; } = SplitNavigationType.ReplaceOnDetail;

        /// <summary>
        /// Gets or sets the document.
        /// </summary>
        public VelreBex.Model.Item.Document Document
        {
            get => document;
            set
            {
                // Assigning the same document again returns here, so no new download is started.
                if (Equals(document, value)) return;
                document = value;
                // OnDocumentChanged runs before the change is raised, so listeners already see
                // IsLoading true and any new Url.
                OnDocumentChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        public VelreBex.Server.IRemoteServer Server
        {
            get => server;
            set
            {
                if (Equals(server, value)) return;
                server = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the document URL.
        /// </summary>
        public Uri Url
        {
            get => url;
            private set
            {
                // Uri equality compares values, so an equal address raises no change.
                if (url == value) return;
                url = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the view model is currently loading.
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value) return;
                isLoading = value;
                OnPropertyChanged();
            }
        }

        public Action ReloadWebView
        {
            get => reloadWebView;
            set
            {
                if (Equals(reloadWebView, value)) return;
                reloadWebView = value;
                OnPropertyChanged();
            }
        }

        public Action<WebNavigationResult> DidNavigate { get; }

        public NavigationType NavigationType => NavigationType.Stack;

        /// <summary>
        /// Detaches the previous resource first, so a late update from an old download cannot
        /// overwrite Url for the new document.
        /// </summary>
        public void OnDocumentChanged()
        {
            if (resource != null)
            {
                resource.OnChange -= DownloadChanged;
            }

            IsLoading = true;

            // this document is just a shortcut
            if (Document.MimeType == "application/internet-shortcut" || Document.MimeType == "text/html")
            {
                // Resource is cleared so that Dispose and the next document change have no handler
                // to detach.
                Url = Document.Url;
                resource = null;
                return;
            }

            var request = new DocumentDownloadRequest
            {
                Document = Document
            };

            // This reads Server, so a null Server fails here for any type other than shortcut or
            // HTML.
            resource = Server.ResourceContainer.GetResource(request);

            resource.OnChange += DownloadChanged;
        }

        /// <summary>
        /// Only the download handler is detached, and the view model's fields keep their values.
        /// </summary>
        public void Dispose()
        {
            if (resource != null)
            {
                resource.OnChange -= DownloadChanged;
            }
        }

        private IResource<DownloadResponse> resource;
        private VelreBex.Model.Item.Document document;
        private VelreBex.Server.IRemoteServer server;
        private Uri url;
        private bool isLoading;
        private Action reloadWebView;

        private void DownloadChanged(object sender, ContentState<DownloadResponse>.Update update)
        {
            // A download is shown once, when it has finished; updates that carry no local file path leave Url
            // unchanged.
            if (update.New.State == State.Finished && update.Old?.State != State.Finished && update.New.Content?.FullPath != null)
            {
                var fullPath = update.New.Content.FullPath;
                // The finished download's local path becomes the address the web view loads.
                Url = new Uri(fullPath);

                if (ReloadWebView != null)
                {
                    // BeginInvokeOnMainThread queues the reload on the UI thread without waiting
                    // for it.
                    MainThread.BeginInvokeOnMainThread(ReloadWebView);
                }
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, so setters pass no argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
