/*
 * A WebViewClient that raises OnPageFinishedEvent with the URL each time a page finishes loading,
 * passing the WebView as sender.
 */
namespace ValsaNix.Droid
{
    using System;
    using Android.Webkit;

    public class ZalvonixWebViewClient : WebViewClient
    {
        public event EventHandler<string> OnPageFinishedEvent;

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            this.OnPageFinishedEvent?.Invoke(view, url);
        }
    }
}
