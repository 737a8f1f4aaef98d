/*
 * Handles downloads started in either web view. A PDF is handed to the ReportWebView's
 * NavigateToReportDocumentPage delegate together with a file name taken from Content-Disposition.
 * On API M and later, any other file is queued with DownloadManager into the public Downloads
 * folder, using the page's cookies and user agent, but only once write-storage permission is
 * granted. Without that permission it requests the permission instead. Non-PDF downloads below API
 * M do nothing.
 */
namespace ValsaNix.Droid.CustomRenderers.Helpers
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Net;
    using Android.OS;
    using Android.Support.V4.Content;
    using Android.Webkit;
    using Android.Widget;
    using Java.Lang;
    using ValsaNix.Views.Report;
    using Splat;
    using Xamarin.Forms.Platform.Android;
    using static Android.Support.V4.App.ActivityCompat;
    using static Android.Support.V4.Content.ContextCompat;

    /// <summary>
    /// The listner that is used to detect download file in either DummyWebView for the WebView.
    /// </summary>
    public class DownloadListner : Object, IDownloadListener, IEnableLogger
    {
        private readonly Context context;
        /// <summary>
        /// This is the fallback name used when the header has no usable filename.
        /// </summary>
        private readonly string filename = "Zalvonix_DownloadedFile";

        public ReportWebView ReportWebView { get; set; }

        public DownloadListner(Context context)
        {
            this.context = context;
        }

        private string ToFileName(string name)
        {
            // Backslashes become slashes so only the last path segment survives: "..\\x\\q1.pdf"
            // becomes "q1.pdf". An input like "a/" yields an empty name and falls back to the
            // default.
            var baseName = System.IO.Path.GetFileName((name ?? string.Empty).Replace('\\', '/'));
            if (string.IsNullOrWhiteSpace(baseName) || baseName == "." || baseName == "..")
            {
                return filename;
            }

            return baseName;
        }

        public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            //if the attached file is pdf, we open it on the report document page instead of downloading it
            if (mimetype.Equals("application/pdf"))
            {
                this.Log().Info("ShouldOverrideUrlLoading - NavigateToReportDocumentPage : " + url);
                string fileName = filename;
                // Only the text after the first literal "filename=" is used, without quotes or
                // trailing parameters; a null header throws.
                if (contentDisposition.Contains("filename=", System.StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Example: `attachment; filename="r 1.pdf"; size=3` produces `r 1.pdf`.
                        // Contains ignores case but Split does not, so "FILENAME=x" makes index
                        // [1] throw; the exception is caught and the default name is kept.
                        var name = contentDisposition.Split("filename=")[1].Split(';')[0].Trim().Trim('"');
                        fileName = this.ToFileName(name);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                // If the property or the delegate is null, nothing happens.
                this.ReportWebView?.NavigateToReportDocumentPage?.Invoke(new System.Uri(url), fileName);
            }
            //if not pdf, we download the file inside the device downlad folder
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // The download is enqueued only when write-storage permission is already granted.
                if (CheckSelfPermission(context, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
                {
                    DownloadManager.Request req = new DownloadManager.Request(Uri.Parse(url));
                    string cookies = CookieManager.Instance.GetCookie(url);
                    // The web view's cookies and user agent are forwarded so the DownloadManager
                    // request carries the same session.
                    req.AddRequestHeader("Cookie", cookies);
                    req.AddRequestHeader("User-Agent", userAgent);
                    req.AllowScanningByMediaScanner();
                    req.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);

                    var dm = (DownloadManager)context.GetSystemService(Context.DownloadService);
                    string fileName = filename;
                    if (contentDisposition.Contains("filename=", System.StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            var name = contentDisposition.Split("filename=")[1].Split(';')[0].Trim().Trim('"');
                            fileName = this.ToFileName(name);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    // The file goes into the public Downloads directory under the parsed or
                    // fallback name.
                    req.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, fileName);
                    dm.Enqueue(req);
                    Android.Widget.Toast.MakeText(context, "Downloading File", ToastLength.Long).Show();
                }
                else
                {
                    // This requests permission with request code 1. Nothing here retries the
                    // download, so the user must start it again.
                    RequestPermissions(context.GetActivity(), new[] { Android.Manifest.Permission.WriteExternalStorage }, 1);
                }
            }
        }
    }
}
