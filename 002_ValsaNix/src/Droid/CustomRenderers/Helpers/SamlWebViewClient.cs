namespace ValsaNix.Droid.CustomRenderers.Helpers
{
    using System;
    using System.IO;
    using Android.Runtime;
    using Android.Webkit;
    using ValsaNix.Views.Login;
    using Xamarin.Forms.Platform.Android;

    /// <summary>
    /// A Web client that is used to wrap web requests.
    /// </summary>
    public class SamlWebViewClient : FormsWebViewClient
    {
        /// <summary>
        /// The renderer to wrap.
        /// </summary>
        private readonly WebViewRenderer renderer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlWebViewClient"/> class.
        /// </summary>
        /// <param name="javaReference">
        /// Reference to the Java object.
        /// </param>
        /// <param name="transfer">
        /// Ownership details.
        /// </param>
        public SamlWebViewClient(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlWebViewClient"/> class.
        /// </summary>
        /// <param name="renderer">
        /// The renderer to wrap.
        /// </param>
        public SamlWebViewClient(WebViewRenderer renderer)
            : base(renderer)
        {
            this.renderer = renderer;
        }

        /// <summary>
        /// Intercepts an incoming request.
        /// </summary>
        /// <param name="view">
        /// Web view.
        /// </param>
        /// <param name="request">
        /// Request to intercept.
        /// </param>
        /// <returns>
        /// Intercepted request as result.
        /// inherited.
        /// </returns>
        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            // Throws if the WebView URL is not a valid absolute System.Uri.
            var uri = new Uri(request.Url.ToString());

            var visualRenderer = this.renderer as SamlWebViewRenderer;
            var formsWebView = visualRenderer?.Element as SamlWebView;

            // A missing ShouldLoadUri predicate, or a renderer that is not a SamlWebViewRenderer,
            // lets every request through to the base client.
            if (formsWebView?.ShouldLoadUri != null && !formsWebView.ShouldLoadUri(uri))
            {
                // This runs on the WebView's request thread, not the UI thread. Each blocked
                // request is held for 500 ms before the empty page is returned.
                Java.Lang.Thread.Sleep(500); // For some unknown reason, Android decides to send all calls twice. This mitigates load issues by sending bogus data.
                // An empty HTML body stands in for the blocked resource, so the page gets a
                // response instead of a network load.
                return new WebResourceResponse("text/html", "UTF-8", new MemoryStream());
            }

            return base.ShouldInterceptRequest(view, request);
        }
    }
}
