/*
 * Intercepts navigations to URLs ending in ".pdf". It downloads each file in the background with
 * HttpClient and saves it under MyDocuments/pdfjs with a GUID name. It then loads the bundled
 * pdf.js viewer pointed at the local copy. All other URLs are left to the WebView.
 */
using Android.Webkit;
using Android.Content;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System;
using Splat;

namespace ValsaNix.Droid.CustomRenderers.Helpers
{
    public class ExternalPdfWebViewClient : WebViewClient, IEnableLogger
    {
        private readonly Context context;

        /// <summary>
        /// Every downloaded PDF is stored in this one folder, which is created on first save.
        /// </summary>
        private readonly string rootDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "pdfjs");
        public ExternalPdfWebViewClient(Context context)
        {
            this.context = context;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var url = request.Url.ToString();
            if (url.EndsWith(".pdf", System.StringComparison.Ordinal))
            {
                Task.Run(async () =>
                {
                try
                {
                    // A fresh GUID gives each download a distinct file, so earlier copies are
                    // never overwritten.
                    var fileName = Guid.NewGuid().ToString();
                    using (HttpClient httpClient = new HttpClient())
                    {
                        // The download runs in the background, so this override returns at once
                        // and the viewer is loaded on the UI thread when the file is saved.
                        var pdfStream = await httpClient.GetStreamAsync(url);
                        string localPdfPath = await SaveFileToDisk(pdfStream, $"{fileName}.pdf");
                        if (!string.IsNullOrWhiteSpace(localPdfPath))
                        {
                            var viewerUrl = $"file:///android_asset/pdfjs/web/viewer.html?file=file://{localPdfPath}";
                            this.Log().Info("Loading external pdf at: " + viewerUrl);
                            // Post moves the load onto the UI thread, because the download runs on
                            // a thread-pool thread.
                            view.Post(() => view.LoadUrl(viewerUrl));
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Failures are only logged, and the current page stays as it is.
                    this.Log().Info("External pdf loading faild: " + ex.Message);
                }
                });
                return true;
            }
            // Other URLs return false, so the WebView continues its own navigation to them.
            return false;
        }
        /// <summary>
        /// Buffers the whole stream in memory, then writes it in one call, replacing any file of
        /// the same name.
        /// </summary>
        public async Task<string> SaveFileToDisk(Stream pdfStream, string fileName)
        {
            if (!Directory.Exists(rootDir))
            {
                Directory.CreateDirectory(rootDir);
            }
            var filePath = Path.Combine(rootDir, fileName);

            using (var memoryStream = new MemoryStream())
            {
                await pdfStream.CopyToAsync(memoryStream);
                File.WriteAllBytes(filePath, memoryStream.ToArray());
            }
            // Return the path of the file
            return filePath;
        }
    }
}
