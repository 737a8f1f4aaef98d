/*
 * Decides where each web view navigation goes. PDF links and report links load in the current
 * view. When there is no renderer and the view is a popup DummyWebView, links to the report's host
 * are handed back to the main view, and links to other hosts open in the system browser. When a
 * renderer is present, OnPageFinished raises the navigated event and copies the page title onto
 * the ReportWebView. The remaining overrides only log.
 */
namespace ValsaNix.Droid.CustomRenderers.Helpers
{
    using System;
    using Android.Webkit;
    using Android.Content;
    using ValsaNix.Views.Report;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using Splat;
    using WebView = Android.Webkit.WebView;

    /// <summary>
    /// Web client that is used to modify (override) incoming web requests so that we can forward it to DummmyWebView.
    /// </summary>
    public class CustomWebViewClient : WebViewClient, IEnableLogger
    {
        private readonly Context context;

        /// <summary>
        /// A null value marks a client attached to a popup DummyWebView, as the shown chrome client
        /// creates it. A non-null value enables the navigated event and the title updates.
        /// </summary>
        private ReportWebViewRenderer rederer;

        public CustomWebViewClient(Context context, ReportWebViewRenderer renderer)
        {
            this.context = context;
            this.rederer = renderer;
        }

        /// <summary>
        /// ReportURL supplies the host that popup links are compared against, so this property must
        /// be set before a popup navigates.
        /// </summary>
        public ReportWebView ReportWebView { get; set; }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var url = request.Url.ToString();

            //if the url is for a pdf file or a report document, load it directly in the current view
            if ((url.EndsWith(".pdf", System.StringComparison.Ordinal) || (url.Contains("iid=") && !url.Contains("OLAP%20session%20not%20found"))))
            {
                // Matches are case-sensitive: ".../q1.pdf" matches, but ".../Q1.PDF" does not. A
                // URL with "iid=" but also containing "OLAP%20session%20not%20found" falls through
                // to the checks below.
                view.LoadUrl(url);
                // Returning true tells the WebView the client handled the URL, so it does not load
                // it a second time.
                return true;
            }
            if (rederer == null && view is DummyWebView dummyWebView)
            {
                try
                {
                    var reportUri = Android.Net.Uri.Parse(this.ReportWebView.ReportURL);
                    var requestedUri = Android.Net.Uri.Parse(url);
                    var isSameHost = reportUri.Host == requestedUri.Host;

                    // This branch does not return true, so execution continues to return false and
                    // the dummy view also proceeds with its own load.
                    if (isSameHost)
                    {
                        this.Log().Info("ShouldOverrideUrlLoading - LoadOnMainWebView : " + url);
                        ////Open our url in the original Webview not the DummyWebView
                        dummyWebView.LoadOnMainWebView(url);
                    }
                    else
                    {
                        this.Log().Info("ShouldOverrideUrlLoading - LoadOn Essentials.Browser: " + url);
                        // OpenAsync is not awaited. Returning true stops the dummy view from
                        // loading the external URL.
                        Xamarin.Essentials.Browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
                        return true;
                    }
                }
                catch (System.Exception ex)
                {
                    // This is reached, for example, when ReportWebView is unset, which throws a
                    // NullReferenceException. The method then returns false.
                    this.Log().Warn("Url loading from dummyWebView failed: " + ex.Message + " url: " + url);
                }
            }
            // False lets the WebView carry on with its default load of the URL.
            return false;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            try
            {
                base.OnPageFinished(view, url);
                this.Log().Info("OnPageFinished: " + (url ?? string.Empty));
                // Popup clients have no renderer, so they stop after logging.
                if (rederer == null)
                {
                    return;
                }
                /////It doesn't send navigated evemt automaticaly from outer webview.
                if (rederer?.SendNavigatedEvent ?? false)
                {
                    // The arguments always report NewPage and Success, whatever actually happened.
                    var args = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success);
                    rederer?.ElementController?.SendNavigated(args);
                }

                // The cast reaches the Forms Element, and only a ReportWebView element receives
                // the title.
                if (((VisualElementRenderer<Xamarin.Forms.WebView>)rederer)?.Element is ReportWebView reportWebView)
                {
                    reportWebView.PageTitle = view.Title;
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are swallowed so they never propagate out of the Android callback.
                this.Log().Warn(ex, "exception occured in OnPageFinished");
            }
        }

        public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            this.Log().Info("OnPageStarted: " + (url ?? string.Empty));
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            this.Log().Info("OnReceivedError: " + (request?.Url?.ToString() ?? string.Empty) + "   error: " + (error?.Description ?? string.Empty) + "   errorCode: " + (error?.ErrorCode.ToString() ?? string.Empty));
        }

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            base.OnReceivedHttpError(view, request, errorResponse);
            this.Log().Info("OnReceivedHttpError: " + (request?.Url?.ToString() ?? string.Empty) + " error: " + (errorResponse?.ReasonPhrase ?? string.Empty) + "code: " + (errorResponse?.StatusCode.ToString() ?? string.Empty));
        }

        public override bool OnRenderProcessGone(WebView view, RenderProcessGoneDetail detail)
        {
            // Returning the base result leaves recovery from a crashed renderer to the default
            // handling.
            this.Log().Info("OnRenderProcessGone: " + (detail?.DidCrash().ToString() ?? string.Empty));
            return base.OnRenderProcessGone(view, detail);
        }
    }
}
