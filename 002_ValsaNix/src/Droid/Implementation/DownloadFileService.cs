/*
 * Runs file downloads on the worker thread of an IntentService, which handles one intent at a
 * time. A caller puts a url, headers, a target path and a ResultReceiver into the intent. Before
 * starting, it can register a cancellation source under that path in the shared Downloads map. The
 * handler looks that source up, reads the whole body into memory, writes it to the path, and
 * reports each stage through the receiver as a Bundle whose result code equals the status. The map
 * entry is removed when the handler ends, whatever the outcome.
 */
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
            public DownloadFileService() : base("DownloadFileService"){
            }

            /// <summary>
            /// The cancellation of each started download by its path; an aborted one writes no file.
            /// </summary>
            internal static readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Threading.CancellationTokenSource> Downloads =
                new System.Collections.Concurrent.ConcurrentDictionary<string, System.Threading.CancellationTokenSource>();

            /// <summary>
            /// Downloads the file with the given headers (the session's token and cookies) and writes it to the path;
            /// the receiver is told when it runs and when it is completed, failed or cancelled.
            /// </summary>
            protected override void OnHandleIntent(Intent intent)
            {
                var url = intent.GetStringExtra("url");
                // Missing headers become an empty array, so the loop below runs zero times.
                var headers = intent.GetStringArrayExtra("headers") ?? new string[0];
                var path = intent.GetStringExtra("path");
                var receiver = intent.GetParcelableExtra("receiver") as ResultReceiver;
                // With no registered source, the download cannot be cancelled.
                var cancellation = Downloads.TryGetValue(path, out var source) ? source.Token : System.Threading.CancellationToken.None;

                Report(receiver, DownloadFileStatus.RUNNING, 0, null);
                try
                {
                    // With UseCookies off, Cookie entries from the header list are sent exactly as
                    // given.
                    using var httpClient = new HttpClient(new HttpClientHandler { UseCookies = false });
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);
                    // Each entry is split at its first colon only, so "Cookie: a=b:c" becomes
                    // "Cookie" and " a=b:c"; entries without a colon are dropped.
                    foreach (var header in headers.Select(header => header.Split(new[] { ':' }, 2)).Where(keyValue => keyValue.Length == 2))
                    {
                        request.Headers.TryAddWithoutValidation(header[0], header[1]);
                    }

                    // Blocking on Result works here because OnHandleIntent runs off the main
                    // thread; a non-success status throws and ends in the failure branch.
                    using var response = httpClient.SendAsync(request, cancellation).Result.EnsureSuccessStatusCode();
                    var content = response.Content.ReadAsByteArrayAsync().Result;
                    // Reading the body is given no token, so this check keeps a cancelled download
                    // from writing its file.
                    cancellation.ThrowIfCancellationRequested();
                    System.IO.File.WriteAllBytes(path, content);
                    Report(receiver, DownloadFileStatus.COMPLETED, content.Length, null);
                }
                catch (Exception) when (cancellation.IsCancellationRequested)
                {
                    // The filter sends any exception here once cancellation was requested, even
                    // one with another cause.
                    Report(receiver, DownloadFileStatus.CANCELED, 0, null);
                }
                catch (Exception exception)
                {
                    this.Log().Warn(exception, "Download of " + url + " failed");
                    Report(receiver, DownloadFileStatus.FAILED, 0, exception.Message);
                }
                finally
                {
                    // This runs on every outcome, so the same path can be registered again for a
                    // new download.
                    Downloads.TryRemove(path, out _);
                }
            }

            /// <summary>
            /// Both byte counts carry the same value: the full length on completion and zero
            /// otherwise, so the receiver never sees partial progress.
            /// </summary>
            private static void Report(ResultReceiver receiver, DownloadFileStatus status, float bytes, string details)
            {
                var data = new Bundle();
                data.PutInt("status", (int)status);
                data.PutFloat("totalBytesExpected", bytes);
                data.PutFloat("totalBytesWritten", bytes);
                data.PutString("statusDetails", details);
                // With a null receiver, the report is built but nothing is sent.
                receiver?.Send((int)status, data);
            }
        }
}
