/*
 * Renders the shared ReportWebView with a native Android WebView. On each element change it
 * installs three delegates on the shared element, LoadReport, ReloadWebPage and
 * EvaluateScriptAsync, and then calls WebViewConfigurationFinished. LoadReport configures the
 * WebView's settings, clients and download listener, copies cookies into the Android CookieManager
 * and loads ReportURL. ReloadWebPage rebuilds the cookies and reloads without reconfiguring.
 * EvaluateScriptAsync runs a script and reshapes the text result by request type. While a finger
 * is down, the touch handler stops parent views from intercepting the gesture.
 */
using System;
using System.Net;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using ValsaNix.Droid.CustomRenderers.Helpers;
using ValsaNix.Views.Report;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ValsaNix.Droid
{
    public class ReportWebViewRenderer : WebViewRenderer, Android.Views.View.IOnTouchListener
    {
        /// <summary>
        /// Starts true; ReloadWebPage sets it to false. The renderer itself is handed to
        /// CustomWebViewClient.
        /// </summary>
        public bool SendNavigatedEvent { get; private set; } = true;

        private readonly Context context;
        public ReportWebViewRenderer(Context context) : base(context)
        {
            this.context = context;
        }
        public IWebViewController ElementController => base.Element;
        public ReportWebView CookieWebView {
            get { return Element as ReportWebView; }
        }

        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
            // Returning false leaves the event unconsumed.
            return false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            // Null when the renderer is being detached or the element is not a ReportWebView; no
            // delegates are installed then.
            if (CookieWebView == null)
            {
                return;
            }

            // These delegates let the shared ReportWebView drive the native WebView; they are
            // installed on every element change that has a new element, and Control must already
            // exist when they run.
            CookieWebView.LoadReport = () => LoadReport();
            // Does not call InitializeWebView, so it depends on LoadReport having configured
            // Control. AddCookies runs first because it wipes the cookie store before refilling
            // it.
            CookieWebView.ReloadWebPage = () => {
                AddCookies();
                SendNavigatedEvent = false;
                Control.LoadUrl((Element as ReportWebView).ReportURL);
            };
            CookieWebView.EvaluateScriptAsync = async (string script, JSReqstType type) => {
                try
                {
                    var jsValue = new JavaScriptResult();
                    // JavaScriptResult receives the script's value as text, and its JsResult task
                    // completes with it.
                    Control.EvaluateJavascript(script, jsValue);
                    var rawResult = await jsValue.JsResult;

                    switch (type)
                    {
                        case JSReqstType.Size:
                        case JSReqstType.Width:
                        case JSReqstType.Height:
                            // Example: "[320,480]" becomes "320,480"; Width returns "320", Height
                            // "480", Size "320,480". A missing comma makes the Height index throw,
                            // which yields an empty string below.
                            rawResult = rawResult.Replace("[", string.Empty);
                            rawResult = rawResult.Replace("]", string.Empty);
                            var resultArray = rawResult.Split(',');
                            if (type == JSReqstType.Width) {
                                return resultArray[0];
                            }
                            if (type == JSReqstType.Height) {
                                return resultArray[1];
                            }
                            if (type == JSReqstType.Size) {
                                return rawResult;
                            } 
                            break;
                        case JSReqstType.LoadingState:
                            // The boolean text is mapped to "1" or "0"; any other text falls
                            // through and is returned unchanged.
                            if (rawResult.Equals("true")) {
                                return "1";
                            }
                            if (rawResult.Equals("false")) {
                                return "0";
                            }
                            break;
                        case JSReqstType.ActiveReports:
                            if (rawResult.Contains("\\")) //if result is json object
                            {
                                // EvaluateJavascript encodes string results as JSON, so
                                // "{\"id\":1}" in quotes loses its backslashes and then its outer
                                // quotes, leaving {"id":1}. Every backslash is removed, including
                                // ones inside values.
                                rawResult = rawResult.Replace("\\", string.Empty); //remove special characters
                                rawResult = rawResult.Substring(1, rawResult.Length - 2); //remove quotation marks
                            }
                            return rawResult;
                    }
                    // Reached for request types without a case, or when no branch inside a case
                    // returned.
                    return rawResult;
                }
                catch (Exception)
                {
                    // Any failure, such as a null Control or a null result, yields an empty string
                    // instead of an exception.
                    return string.Empty;
                }
            };
            // Signals the element only after all delegates are installed.
            CookieWebView.WebViewConfigurationFinished();
        }

        private void LoadReport() {
            // Settings and clients are applied before the cookies are set and the page is loaded,
            // so the first load already uses them.
            InitializeWebView();
            AddCookies();
            Control.LoadUrl((Element as ReportWebView).ReportURL);
        }

        private void InitializeWebView()
        {
            Android.Webkit.WebView webView = Control;
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.SetAppCacheEnabled(true);
            webView.Settings.DatabaseEnabled = true;
            webView.Settings.DomStorageEnabled = true;
            webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.UseWideViewPort = true;
            webView.Settings.SetSupportZoom(true);
            webView.Settings.AllowFileAccess = true;
            // File access is on, but pages loaded from file URLs may not read other files or other
            // origins.
            webView.Settings.AllowFileAccessFromFileURLs = false;
            webView.Settings.AllowUniversalAccessFromFileURLs = false;
            webView.Settings.SetSupportMultipleWindows(true);
            webView.Touch += Control_Touch;
            (Element as ReportWebView).GetPageTitle = () => webView.Title;

            webView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);

            CookieWebView.EnableScrolling = (bool enable) =>
            {
            };

            CustomWebViewClient customWebViewClient = new CustomWebViewClient(context, this);
            customWebViewClient.ReportWebView = CookieWebView;
            webView.SetWebViewClient(customWebViewClient);
            webView.SetWebChromeClient(new ReportWebViewChromeClient(context));
            webView.SetDownloadListener(new DownloadListner(context) { ReportWebView = CookieWebView });
        }

        private void AddCookies()
        {
            var cookieManager = CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            // Clears the process-wide cookie store, so only the cookies added below remain.
            cookieManager.RemoveAllCookie();

            var uri = new Uri((Element as ReportWebView).ReportURL);
            // Only cookies from the element's container that match ReportURL are copied.
            CookieCollection collection = (Element as ReportWebView).Cookies.GetCookies(uri);
            for (var i = 0; i < collection.Count; i++)
            {
                var cookieValue = collection[i].Value;
                var cookieDomain = collection[i].Domain;
                var cookieName = collection[i].Name;
                // A cookie named sid with value 42 is written as "sid=42" under its own domain.
                cookieManager.SetCookie(cookieDomain, cookieName + "=" + cookieValue);
            }

            cookieManager.SetCookie(uri.Host, "Host=" + uri.Host);
            // The token string is stored as given, so it must already be in name=value form.
            cookieManager.SetCookie(uri.Host, CookieWebView.Token);

            cookieManager.SetAcceptCookie(true);
        }

        private void Control_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    // On Down, the parent may not steal the gesture; on Up, interception is
                    // allowed again.
                    Control.Parent.RequestDisallowInterceptTouchEvent(true);
                    break;
                case MotionEventActions.Up:
                    Control.Parent.RequestDisallowInterceptTouchEvent(false);
                    break;
            }

            // A Touch subscription takes over the view's touch listener, so the event is forwarded
            // for the WebView to still scroll, zoom and handle taps.
            Control.OnTouchEvent(e.Event);
        }
    }
}
