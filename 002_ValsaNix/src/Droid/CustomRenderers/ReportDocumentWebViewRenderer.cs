/*
 * Shows a report document as a PDF inside an Android WebView, using a pdf.js viewer page bundled
 * in the app assets. When the element attaches, the renderer gives it a LoadDocument action.
 * Calling that action configures the WebView, reads the JDX_SID cookie and downloads the PDF with
 * an HttpClient. It then saves the file under the app's local data folder and points the viewer
 * page at it. Only URLs ending in .pdf or containing iid= are loaded. Any other URL leaves the
 * WebView unchanged, and download failures are only logged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Webkit;
using ValsaNix.Droid.CustomRenderers;
using ValsaNix.Views.Report;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ReportDocumentWebView), typeof(ReportDocumentWebViewRenderer))]
namespace ValsaNix.Droid.CustomRenderers
{
    public class ReportDocumentWebViewRenderer : WebViewRenderer, IEnableLogger
    {
        private readonly Context context;
        /// <summary>
        /// Holds the last JDX_SID cookie value found for the element's URL. It is never cleared, so
        /// a value from an earlier load remains when no such cookie is found.
        /// </summary>
        private string jdxSid;


        public ReportDocumentWebViewRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        public ReportDocumentWebView DocumentWebView { get => Element as ReportDocumentWebView; }


        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (DocumentWebView != null)
            {
                // The element stores the action and decides when to invoke it; nothing is loaded
                // at this point.
                DocumentWebView.LoadDocument = LoadDocument();
            }
        }

        private void InitializeWebView()
        {
            var nativeWebView = Control;
            nativeWebView.Settings.JavaScriptEnabled = true;
            nativeWebView.Settings.SetAppCacheEnabled(true);
            nativeWebView.Settings.DatabaseEnabled = true;
            nativeWebView.Settings.DomStorageEnabled = true;
            nativeWebView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            nativeWebView.Settings.LoadWithOverviewMode = true;
            nativeWebView.Settings.UseWideViewPort = true;
            nativeWebView.Settings.SetSupportZoom(true);
            nativeWebView.Settings.AllowFileAccess = true;
            nativeWebView.Settings.AllowFileAccessFromFileURLs = true;
            nativeWebView.Settings.AllowUniversalAccessFromFileURLs = false;

            var layoutParams = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);
            nativeWebView.LayoutParameters = layoutParams;
        }

        private void GetJDXSID()
        {
            // Walks every cookie stored for the element's URL. If several are named JDX_SID, the
            // last one wins.
            var webViewCookies = (Element as ReportDocumentWebView).Cookies.GetCookies((Element as ReportDocumentWebView).Url);
            for (int i = 0; i < webViewCookies.Count; i++)
            {
                var cookieValue = webViewCookies[i].Value;
                var cookieName = webViewCookies[i].Name;
                if (cookieName.Equals("JDX_SID"))
                {
                    jdxSid = cookieValue;
                }
            }
        }

        private Action LoadDocument()
        {
            return async () =>
            {
                // First we need to initialize the WebView. The reason we do it this way
                // instead of doing it in the constructor is that Element is still null when
                // the constructor is run.
                InitializeWebView();
                GetJDXSID();
                string url = (Element as ReportDocumentWebView).Url.ToString();
                var fileName = (Element as ReportDocumentWebView).FileName;
                // The .pdf check ignores case, so a URL ending in .PDF also loads.
                if (url.EndsWith(@".pdf", StringComparison.OrdinalIgnoreCase) || url.Contains("iid="))
                {
                    try
                    {
                        var cookieContainer = new CookieContainer();
                        // Takes the text after the first '=' up to the next '&'. For example,
                        // ...?iid=42&x=1 splits into "...?iid", "42&x" and "1". That yields 42, so
                        // the request carries a cookie named JDX_SID_42 whose value is the session
                        // value followed by -42.
                        if (url.Contains("iid=") && !string.IsNullOrEmpty(jdxSid))
                        {
                            var urlParts = url.Split(new char[] { '=' });
                            var iidValue = urlParts[1].Split(new char[] { '&' })[0];
                            cookieContainer.Add(new Uri(url), new Cookie("JDX_SID_" + iidValue, jdxSid + "-" + iidValue));
                        }
                        // Without a file name, a new GUID names the file, so each such load writes
                        // a new file. A given name overwrites the earlier file of that name.
                        fileName = string.IsNullOrWhiteSpace(fileName) ? Guid.NewGuid().ToString() : fileName;

                        var httpClientHandler = new HttpClientHandler { CookieContainer = cookieContainer };
                        using (var httpClient = new HttpClient(httpClientHandler))
                        {
                            // The download and file write are awaited, so the calling thread is
                            // not blocked; Task.Run keeps the inner awaits off the calling context.
                            var pdfStream = await Task.Run(() => httpClient.GetStreamAsync(url));

                            var localFilePath = await Task.Run(() => SaveFileToDisk(pdfStream, $"{fileName}.pdf"));

                            if (!string.IsNullOrWhiteSpace(localFilePath))
                            {
                                // The viewer page receives the absolute path of the saved file in
                                // its file query parameter.
                                var path = $"file:///android_asset/pdfjs/web/viewer.html?file=file://{localFilePath}";
                                LogHost.Log(this).Info("Loading external pdf at: " + path);
                                Control.LoadUrl(path);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed download, write or URL parse is logged at Info level, and the
                        // WebView keeps whatever it showed before.
                        LogHost.Log(this).Info("Internal/ External pdf loading faild: " + ex.Message + " url: " + url);
                    }
                }
            };
        }

        private async Task<string> SaveFileToDisk(Stream pdfStream, string fileName)
        {
            // Files go into a pdfjs folder under the local application data directory, which is
            // created on first use.
            string rootDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "pdfjs");
            if (!Directory.Exists(rootDir))
            {
                Directory.CreateDirectory(rootDir);
            }

            string filePath = System.IO.Path.Combine(rootDir, fileName);

            // The whole download is buffered in memory and then written to disk in one call.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                await pdfStream.CopyToAsync(memoryStream);
                File.WriteAllBytes(filePath, memoryStream.ToArray());
            }

            // The returned path is never empty, so LoadDocument's whitespace check passes whenever
            // this method completes.
            return filePath;
        }
    }
}
