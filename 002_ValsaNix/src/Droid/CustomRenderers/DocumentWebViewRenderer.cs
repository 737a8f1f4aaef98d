/*
 * Registers this renderer for the shared DocumentWebView so that an Android web view draws it.
 * When a document view is attached, the renderer turns on file access, makes the view fill its
 * parent, hands the element a reload action and runs that action once; a detached view loses its
 * action. The action chooses by MIME type: web pages and internet shortcuts load their URL
 * directly, PDFs open in the bundled pdf.js viewer page pointed at the local file, and any other
 * type goes to another app through a view intent, with a toast when no app can open it.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(ValsaNix.Views.Document.DocumentWebView), typeof(ValsaNix.Droid.CustomRenderers.DocumentWebViewRenderer))]
namespace ValsaNix.Droid.CustomRenderers
{
    using System;

    using Android.Content;
    using Android.Net;
    using Android.Views;
    using Android.Webkit;
    using Android.Widget;
    using ValsaNix.Views.Document;
    using Splat;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using Console = System.Console;
    using Environment = Android.OS.Environment;

    public class DocumentWebViewRenderer : WebViewRenderer, IEnableLogger
    {
        private readonly Context context;

        public DocumentWebViewRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement is DocumentWebView oldWebView)
            {
                // Clearing the detached element's delegate stops it from calling back into this
                // renderer.
                oldWebView.ReloadWebPage = null;
            }

            if (e.NewElement is DocumentWebView webView)
            {
                this.InitializeWebView();
                // Each call to ReloadWebPage() builds a new delegate, so the stored one and the
                // one run below are separate instances, but both read the current Element and
                // Control.
                webView.ReloadWebPage = this.ReloadWebPage();
                // Running the action right away shows the document as soon as the view is
                // attached, without waiting for the element to ask.
                this.ReloadWebPage()();
            }
        }

        private void InitializeWebView()
        {
            // The renderer's own view shows the documents; the viewer reads downloaded files from the app's folder.
            var webView = this.Control;

            webView.Settings.AllowFileAccess = true;
            webView.Settings.AllowUniversalAccessFromFileURLs = false;

            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            webView.LayoutParameters = layoutParams;
        }

        private Action ReloadWebPage()
        {
            return new Action(() =>
            {
                // Element and Url are read when the action runs, not when it is built, so a later
                // change to the Url is picked up by the next reload.
                if (!(this.Element is DocumentWebView webView))
                {
                    return;
                }

                if (webView.Url == null || this.Control == null)
                {
                    return;
                }

                switch (webView.MimeType)
                {
                    case "application/internet-shortcut":
                    case "text/html":
                    {
                        // File-URL access is off for web pages and on for PDFs, because the viewer
                        // page is itself a file URL that must read a second local file.
                        this.Control.Settings.AllowFileAccessFromFileURLs = false;
                        this.Control.LoadUrl(webView.Url.AbsoluteUri);
                        break;
                    }
                    case "application/pdf":
                    {
                        this.Control.Settings.AllowFileAccessFromFileURLs = true;
                        var url = string.Format("file:///android_asset/pdfjs/web/viewer.html?file=file://{0}", webView.Url.AbsolutePath);

                        this.Log().Info("Loading pdf at: " +  url);

                        this.Control.LoadUrl(url);
                        break;
                    }
                    default:
                    {
                        var file = new Java.IO.File(webView.Url.LocalPath);
                        file.SetReadable(true);
                        var uri = Android.Net.Uri.FromFile(file);
                        var myIntent = new Intent(Intent.ActionView);
                        myIntent.SetDataAndType(uri, webView.MimeType);
                        // NewTask lets the start succeed from a context that is not an activity,
                        // and NewDocument opens the viewer as its own task entry.
                        myIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument);
                        try
                        {
                            // When no app handles the type, StartActivity throws; the catch turns
                            // any exception into a short toast.
                            this.context.StartActivity(myIntent);
                        }
                        catch (Exception)
                        {
                            Toast.MakeText(this.context, "No Application Available to view Document", ToastLength.Short).Show();
                        }

                        break;
                    }

                }
            });
        }
    }
}
