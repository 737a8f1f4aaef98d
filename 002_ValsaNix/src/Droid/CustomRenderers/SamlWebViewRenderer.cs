/*
 * Renders SamlWebView with a SamlWebViewClient built around this renderer. On each element change
 * it clears every cookie in the Android WebView store and blocks HTTP content inside HTTPS pages.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(ValsaNix.Views.Login.SamlWebView), typeof(ValsaNix.Droid.CustomRenderers.SamlWebViewRenderer))]
namespace ValsaNix.Droid.CustomRenderers
{
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using Android.Content;
    using Android.Runtime;
    using Android.Webkit;
    using VelreBex;
    using ValsaNix.Droid.CustomRenderers.Helpers;
    using ValsaNix.Droid.Implementation;
    using Plugin.CurrentActivity;
    using Splat;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using XWebView = Xamarin.Forms.WebView;

    public class SamlWebViewRenderer : WebViewRenderer
    {
        public SamlWebViewRenderer(Context context) : base(context)
        {
        }

        protected override WebViewClient GetWebViewClient()
        {
            return new SamlWebViewClient(this);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XWebView> e)
        {
            base.OnElementChanged(e);
            var cookieManager = Android.Webkit.CookieManager.Instance;
            // The cookie store is shared by the whole app, so this also drops cookies set through
            // any other WebView.
            cookieManager.RemoveAllCookie();
            // Control is read after the base call, which creates the native WebView.
            this.Control.Settings.MixedContentMode = MixedContentHandling.NeverAllow;
        }
    }
}
