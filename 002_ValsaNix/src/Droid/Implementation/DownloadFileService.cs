namespace ValsaNix.Droid.Implementation
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Plugin.DownloadManager.Abstractions;
    using VelreBex;
    using ValsaNix.Models;
    using Splat;

    [Service]
    public class DownloadFileService : IntentService, IEnableLogger
        {
            /// <summary>
            /// IntentService handles one intent at a time on a worker thread, so the blocking
            /// .Result calls below do not hold the UI thread.
            /// </summary>
            public DownloadFileService() : base("DownloadFileService"){
            }

            /// <summary>
            /// Downloads the file with the given headers (the session's token and cookies) and writes it to the path;
            /// the receiver is told when it runs and when it is completed or failed.
            /// </summary>
            protected override void OnHandleIntent(Intent intent)
            {
                var url = intent.GetStringExtra("url");
                // A missing headers extra means no extra headers are sent.
                var headers = intent.GetStringArrayExtra("headers") ?? new string[0];
                var path = intent.GetStringExtra("path");
                var receiver = intent.GetParcelableExtra("receiver") as ResultReceiver;

                Report(receiver, DownloadFileStatus.RUNNING, 0, null);
                try
                {
                    // With the cookie container off, Cookie headers from the extras are sent
                    // exactly as given.
                    using var httpClient = new HttpClient(new HttpClientHandler { UseCookies = false });
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);
                    // Entries split at the first colon only, so "Cookie: a=b:c" gives "Cookie" and
                    // " a=b:c". Entries without a colon are skipped.
                    foreach (var header in headers.Select(header => header.Split(new[] { ':' }, 2)).Where(keyValue => keyValue.Length == 2))
                    {
                        request.Headers.TryAddWithoutValidation(header[0], header[1]);
                    }

                    // A non-success status throws, so nothing is written and FAILED is reported.
                    using var response = httpClient.SendAsync(request).Result.EnsureSuccessStatusCode();
                    var content = response.Content.ReadAsByteArrayAsync().Result;
                    System.IO.File.WriteAllBytes(path, content);
                    Report(receiver, DownloadFileStatus.COMPLETED, content.Length, null);
                }
                catch (Exception exception)
                {
                    this.Log().Warn(exception, "Download of " + url + " failed");
                    Report(receiver, DownloadFileStatus.FAILED, 0, exception.Message);
                }
            }

            /// <summary>
            /// The whole body arrives at once, so expected and written bytes are equal. They are 0
            /// for RUNNING and FAILED.
            /// </summary>
            private static void Report(ResultReceiver receiver, DownloadFileStatus status, float bytes, string details)
            {
                var data = new Bundle();
                data.PutInt("status", (int)status);
                data.PutFloat("totalBytesExpected", bytes);
                data.PutFloat("totalBytesWritten", bytes);
                data.PutString("statusDetails", details);
                // With no receiver, nothing is reported and the download still runs.
                receiver?.Send((int)status, data);
            }
        }
}
