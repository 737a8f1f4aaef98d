/*
 * Runs downloads for the plugin's download manager interface by handing each one to an Android
 * background service rather than downloading in-process. Start, posted to the main thread, marks
 * the file pending and registers a cancellation source in the service's shared Downloads map,
 * keyed by the file's resolved path. It then starts the service with the URL, headers and path,
 * and adds the file to a locked queue. A result receiver copies status and progress back onto the
 * file and drops it from the queue once it completes, fails or is cancelled. Abort cancels through
 * the same path-keyed map, and every queue change raises CollectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.AppCenter.Crashes;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Splat;
using Xamarin.Essentials;

namespace ValsaNix.Droid.Implementation
{
    public class ServiceDownloadManager : IDownloadManager
    {
        /// <summary>
        /// Uses the application context, so the service can be started without an activity.
        /// </summary>
        public ServiceDownloadManager() : this(Application.Context)
        {
        }

        private readonly Context context;

        /// <summary>
        /// Guarded by its own lock; outside readers only get copies through Queue.
        /// </summary>
        private readonly IList<IDownloadFile> queue = new List<IDownloadFile>();

        public ServiceDownloadManager(Context context)
        {
            this.context = context;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerable<IDownloadFile> Queue
        {
            get
            {
                lock (queue)
                {
                    // Returns a copy, so callers can enumerate while status callbacks remove
                    // files; AbortAll depends on this because Abort removes entries during its
                    // loop.
                    return queue.ToList();
                }
            }
        }

        /// <summary>
        /// Must be set before Start or Abort, because DownloadPath calls it to build both the
        /// service's target path and the cancellation key.
        /// </summary>
        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public void Abort(IDownloadFile file)
        {
            // The service stops the download to the file's path, waiting or running, and reports it cancelled.
            if (DownloadFileService.Downloads.TryGetValue(DownloadPath(file), out var cancellation))
            {
                cancellation.Cancel();
            }

            // Runs whether or not a cancellation source was found for the path.
            RemoveFile(file);
        }

        public void AbortAll()
        {
            foreach (var file in Queue)
            {
                Abort(file);
            }
        }

        public IDownloadFile CreateDownloadFile(string url)
        {
            // With no headers, the service receives an empty header array.
            return CreateDownloadFile(url, new Dictionary<string, string>());
        }

        public IDownloadFile CreateDownloadFile(string url, IDictionary<string, string> headers)
        {
            return new DownloadFileImplementation(url, headers);
        }

        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            LogHost.Default.Info("start background download using service");
            
            // Posted, so Start returns before the file is queued or the service is started.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (file is DownloadFileImplementation implementation)
                    {
                        implementation.Status = DownloadFileStatus.PENDING;
                    }

                    var intent = new Intent(context, typeof(DownloadFileService));
                    var resultReceiver = new StatusReceiver(new Handler(), data =>
                    {
                        if (file is DownloadFileImplementation downloadFileImplementation)
                        {
                            // The service sends the status as an int and the byte counts as
                            // floats.
                            downloadFileImplementation.Status = (DownloadFileStatus) data.GetInt("status");
                            downloadFileImplementation.TotalBytesExpected = data.GetFloat("totalBytesExpected");
                            downloadFileImplementation.TotalBytesWritten =  data.GetFloat("totalBytesWritten");
                            downloadFileImplementation.StatusDetails = data.GetString("statusDetails");

                            // Only terminal statuses end tracking; pending or running updates
                            // leave the file queued.
                            switch (downloadFileImplementation.Status)
                            {
                                case DownloadFileStatus.COMPLETED:
                                case DownloadFileStatus.FAILED:
                                case DownloadFileStatus.CANCELED:
                                    RemoveFile(file);
                                    break;
                            }
                        }
                    });

                    intent.PutExtra("receiver", resultReceiver);
                    intent.PutExtra("url", file.Url);
                    intent.PutExtra("headers", file.Headers
                        .Select(header => header.Key + ":" + header.Value)
                        .ToArray());
                    var path = DownloadPath(file);
                    intent.PutExtra("path", path);
                    // Registered before the service starts so Abort can find it; starting again
                    // with the same path replaces the earlier source.
                    DownloadFileService.Downloads[path] = new System.Threading.CancellationTokenSource();

                    context.StartService(intent);
                    
                    // If any earlier step throws, the error goes to App Center and the file never
                    // enters the queue, though its status stays PENDING.
                    AddFile(file);
                } catch (Exception e)
                {
                    Crashes.TrackError(e);
                } 
            });
        }

        /// <summary>
        /// The file's path name is relative to the app's download folder.
        /// </summary>
        private string DownloadPath(IDownloadFile file)
        {
            return Locator.Current.GetService<VelreBex.Cache.Filesystem.IFilesystemHandler>().GetDownloadPath(PathNameForDownloadedFile(file));
        }

        private void AddFile(IDownloadFile file)
        {
            lock (queue)
            {
                queue.Add(file);
            }

            CollectionChanged?.Invoke(Queue, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, file));
        }

        private void RemoveFile(IDownloadFile file)
        {
            lock (queue)
            {
                queue.Remove(file);
            }

            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, file);

            // The sender is a fresh copy of the queue, taken after the lock is released.
            CollectionChanged?.Invoke(Queue, args);
        }

        /// <summary>
        /// Hands the data of each result the download service sends to the callback, on the handler's thread.
        /// </summary>
        private sealed class StatusReceiver : ResultReceiver
        {
            private readonly Action<Bundle> received;

            public StatusReceiver(Handler handler, Action<Bundle> received) : base(handler)
            {
                this.received = received;
            }

            protected override void OnReceiveResult(int resultCode, Bundle resultData)
            {
                // The result code is ignored; everything is read from the bundle's keys.
                this.received(resultData);
            }
        }
    }
}
