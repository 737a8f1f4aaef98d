/*
 * A popup WebView that carries a callback for sending URLs back to the main view.
 */
using System;
using Android.Content;

namespace ValsaNix.Droid.CustomRenderers.Helpers
{
    using Android.Webkit;

    public class DummyWebView : Android.Webkit.WebView
    {
        public DummyWebView(Context context)
            : base(context)
        {
        }

        public Action<string> LoadOnMainWebView { get; set; }
    }
}
