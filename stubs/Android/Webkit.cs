// Stand-in for Android (Mono.Android): Android.Webkit. A WebView loads pages over HTTP with the cookie
// jar of CookieManager, takes its title from the page's <title> and raises the client callbacks on the
// main looper; scripts go to a settable evaluator, at first the page's JavaScript interpreter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Android.Webkit
{
    /// <summary>
    /// Stands in for Android.Webkit, holding cookies in memory only and fetching, reading and
    /// reporting a page on the main looper. Load is the one path for LoadUrl, LoadDataWithBaseURL
    /// and the simulated navigations: it offers the request to the WebViewClient, then fetches over
    /// HTTP with the CookieManager jar, reads a file or asset, or takes the given data, then sets
    /// Url, PageContent and Title between OnPageStarted and OnPageFinished.
    /// </summary>
    public enum ClientError
    {
        Unknown = -1,
        Connect = -6,
        FileNotFound = -14,
    }

    public enum MixedContentHandling
    {
        AlwaysAllow = 0,
        NeverAllow = 1,
    }

    public interface IValueCallback : Android.Runtime.IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IDownloadListener : Android.Runtime.IJavaObject
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public interface IWebResourceRequest : Android.Runtime.IJavaObject
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data)
        {
            this.MimeType = mimeType;
            this.Encoding = encoding;
            this.Data = data;
        }

        public string MimeType { get; }

        public string Encoding { get; }

        public Stream Data { get; }

        public int StatusCode { get; internal set; } = 200;

        public string ReasonPhrase { get; internal set; } = "OK";
    }

    public class WebResourceError : Java.Lang.Object
    {
        internal WebResourceError(ClientError errorCode, string description)
        {
            this.ErrorCode = errorCode;
            this.Description = description;
        }

        public ClientError ErrorCode { get; }

        public string Description { get; }
    }

    /// <summary>
    /// Details of a crashed render process; the stand-in has no render process, so none is reported.
    /// </summary>
    public class RenderProcessGoneDetail : Java.Lang.Object
    {
        private readonly bool didCrash;

        internal RenderProcessGoneDetail(bool didCrash)
        {
            this.didCrash = didCrash;
        }

        public bool DidCrash()
        {
            return this.didCrash;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient()
        {
        }

        protected WebViewClient(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return false;
        }

        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            return null;
        }

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
        }

        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
        }

        public virtual bool OnRenderProcessGone(WebView view, RenderProcessGoneDetail detail)
        {
            return false;
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            return false;
        }

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            return false;
        }

        public class FileChooserParams : Java.Lang.Object
        {
            public FileChooserParams(params string[] acceptTypes)
            {
                this.AcceptTypes = acceptTypes;
            }

            public string[] AcceptTypes { get; }

            /// <summary>
            /// An intent that lets the user pick one file of the accepted types.
            /// </summary>
            public virtual Intent CreateIntent()
            {
                var intent = new Intent("android.intent.action.GET_CONTENT");
                intent.SetDataAndType(null, this.AcceptTypes.FirstOrDefault(type => !string.IsNullOrEmpty(type)) ?? "*/*");
                return intent;
            }
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        private bool supportMultipleWindows;
        private bool supportZoom = true;

        public bool AllowFileAccess { get; set; }

        public bool AllowFileAccessFromFileURLs { get; set; }

        public bool AllowUniversalAccessFromFileURLs { get; set; }

        public bool DatabaseEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }

        public bool JavaScriptEnabled { get; set; }

        public bool LoadWithOverviewMode { get; set; }

        public bool UseWideViewPort { get; set; }

        public MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;

        public bool AppCacheEnabled { get; private set; }

        /// <summary>
        /// A fixed string here, unlike Android, where the default user agent depends on the device
        /// and the WebView version.
        /// </summary>
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 8.0) AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36";

        public void SetAppCacheEnabled(bool flag)
        {
            this.AppCacheEnabled = flag;
        }

        public void SetSupportZoom(bool support)
        {
            this.supportZoom = support;
        }

        public bool SupportZoom()
        {
            return this.supportZoom;
        }

        public void SetSupportMultipleWindows(bool support)
        {
            this.supportMultipleWindows = support;
        }

        public bool SupportMultipleWindows()
        {
            return this.supportMultipleWindows;
        }
    }

    /// <summary>
    /// An in-memory cookie jar shared by every WebView. A URL without a scheme is read as http.
    /// </summary>
    public abstract class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new Jar();

        public abstract bool AcceptCookie();

        public abstract void SetAcceptCookie(bool accept);

        public abstract void SetCookie(string url, string value);

        public abstract string GetCookie(string url);

        [Obsolete("Deprecated like the SDK's: use RemoveAllCookies(IValueCallback).")]
        public abstract void RemoveAllCookie();

        private sealed class Jar : CookieManager
        {
            private CookieContainer cookies = new CookieContainer();
            private bool accept = true;

            public override bool AcceptCookie()
            {
                return this.accept;
            }

            public override void SetAcceptCookie(bool accept)
            {
                this.accept = accept;
            }

            public override void SetCookie(string url, string value)
            {
                var uri = ToUri(url);
                if (uri == null || string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                try
                {
                    lock (this)
                    {
                        this.cookies.SetCookies(uri, value);
                    }
                }
                catch (CookieException)
                {
                    // A malformed cookie is dropped, as the WebView's cookie store does.
                }
            }

            public override string GetCookie(string url)
            {
                var uri = ToUri(url);
                lock (this)
                {
                    var header = uri == null ? string.Empty : this.cookies.GetCookieHeader(uri);
                    return header.Length == 0 ? null : header;
                }
            }

            [Obsolete("Deprecated like the SDK's: use RemoveAllCookies(IValueCallback).")]
            public override void RemoveAllCookie()
            {
                lock (this)
                {
                    this.cookies = new CookieContainer();
                }
            }

            private static System.Uri ToUri(string url)
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    return null;
                }

                var text = url.Contains("://") ? url : "http://" + url.TrimStart('.');
                return System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri : null;
            }
        }
    }

    /// <summary>
    /// A browser view. Loads run on the main looper: the client may intercept the request, then the
    /// page is fetched (http and https with the CookieManager's cookies, file URLs from disk, those
    /// under android_asset from the app's assets), its title taken from the page, and the client told
    /// of start, errors and finish. A response that is an attachment or no text goes to the download
    /// listener instead.
    /// </summary>
    public partial class WebView : ViewGroup
    {
        /// <summary>
        /// The app's assets (the build's Assets folder beside the program) as file URLs name them.
        /// </summary>
        private const string AssetFolder = "/android_asset/";

        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });

        private WebViewClient client = new WebViewClient();
        private WebChromeClient chromeClient;
        private IDownloadListener downloadListener;

        public WebView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Answers the scripts given to EvaluateJavascript with their JSON result ("null" when unset); at first they
        /// run in the page (<see cref="RunPageScript"/>).
        /// </summary>
        public static Func<WebView, string, string> JavaScriptEvaluator { get; set; } = RunPageScript;

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>
        /// Settable here, unlike Android's WebView, whose Title is read-only and comes only from
        /// the page.
        /// </summary>
        public string Title { get; set; }

        public string Url { get; private set; }

        /// <summary>
        /// The text of the page shown, for the evaluator to read.
        /// </summary>
        public string PageContent { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client ?? new WebViewClient();
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            this.chromeClient = client;
        }

        public void SetDownloadListener(IDownloadListener listener)
        {
            this.downloadListener = listener;
        }

        public virtual void LoadUrl(string url)
        {
            Looper.MainLooper.Post(() => this.Load(url, null));
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            // The MIME type, encoding and history URL are ignored in this stub, unlike Android,
            // which uses them to decode and label the data.
            Looper.MainLooper.Post(() => this.Load(baseUrl ?? "about:blank", data ?? string.Empty));
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Looper.MainLooper.Post(() =>
            {
                var result = JavaScriptEvaluator?.Invoke(this, script) ?? "null";
                resultCallback?.OnReceiveValue(result);
            });
        }

        /// <summary>
        /// The page navigates to a URL, as a followed link does: the client may take it over first.
        /// </summary>
        public void SimulateNavigation(string url)
        {
            Looper.MainLooper.Post(() =>
            {
                if (!this.client.ShouldOverrideUrlLoading(this, new Request(url)))
                {
                    this.Load(url, null);
                }
            });
        }

        /// <summary>
        /// The page opens a window for a URL, as window.open does. With multiple windows supported the
        /// chrome client is asked for the new WebView, which then navigates to the URL; otherwise this
        /// view navigates to it.
        /// </summary>
        public void SimulateWindowOpen(string url)
        {
            if (!this.Settings.SupportMultipleWindows() || this.chromeClient == null)
            {
                this.SimulateNavigation(url);
                return;
            }

            Looper.MainLooper.Post(() =>
            {
                var transport = new WebViewTransport();
                var message = new Message(new Handler(sent => (((WebViewTransport)sent.Obj).WebView ?? this).SimulateNavigation(url)))
                {
                    Obj = transport,
                };
                this.chromeClient.OnCreateWindow(this, false, true, message);
            });
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (var i = 0; i < this.ChildCount; i++)
            {
                this.GetChildAt(i).Layout(0, 0, r - l, b - t);
            }
        }

        private void Load(string url, string data)
        {
            var request = new Request(url);
            // Called on the main looper here, unlike Android, which calls ShouldInterceptRequest
            // on a background thread.
            var intercepted = this.client.ShouldInterceptRequest(this, request);
            WebResourceError error = null;
            WebResourceResponse httpError = null;
            var content = data;
            if (intercepted != null)
            {
                content = new StreamReader(intercepted.Data ?? Stream.Null).ReadToEnd();
                httpError = intercepted.StatusCode >= 400 ? intercepted : null;
            }
            else if (content == null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
            {
                HttpResponseMessage response;
                try
                {
                    // The fetch blocks the main looper until the response arrives, unlike
                    // Android's WebView, which loads without blocking the UI thread.
                    response = this.Fetch(ref url);
                }
                catch (Exception exception) when (exception is HttpRequestException || exception is OperationCanceledException)
                {
                    response = null;
                    error = new WebResourceError(ClientError.Connect, exception.Message);
                }

                using (response)
                {
                    if (response != null && !this.Read(url, response, out content, out httpError))
                    {
                        return;
                    }
                }
            }
            else if (content == null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                // Settings.AllowFileAccess is not checked in this stub, unlike Android, which
                // refuses file URLs outside the assets when it is false.
                var path = System.Uri.UnescapeDataString(new System.Uri(url).AbsolutePath);
                path = path.StartsWith(AssetFolder, StringComparison.Ordinal) ? Path.Combine(AppContext.BaseDirectory, "Assets", path.Substring(AssetFolder.Length)) : path;
                content = File.Exists(path) ? File.ReadAllText(path) : null;
                error = content == null ? new WebResourceError(ClientError.FileNotFound, "net::ERR_FILE_NOT_FOUND") : null;
            }

            this.Url = url;
            this.client.OnPageStarted(this, url, null);
            if (error != null)
            {
                this.client.OnReceivedError(this, request, error);
            }
            else if (httpError != null)
            {
                this.client.OnReceivedHttpError(this, request, httpError);
            }

            this.PageContent = content ?? string.Empty;
            this.RunPageScripts(url, this.PageContent);
            var title = Regex.Match(this.PageContent, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            this.Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : url;
            this.client.OnPageFinished(this, url);
        }

        /// <summary>
        /// GETs the URL, following redirects, sending the jar's cookies and keeping those set.
        /// </summary>
        private HttpResponseMessage Fetch(ref string url)
        {
            var cookies = CookieManager.Instance;
            for (var redirects = 0; ; redirects++)
            {
                var message = new HttpRequestMessage(HttpMethod.Get, url);
                message.Headers.TryAddWithoutValidation("User-Agent", this.Settings.UserAgentString);
                var cookie = cookies.GetCookie(url);
                if (cookie != null)
                {
                    message.Headers.TryAddWithoutValidation("Cookie", cookie);
                }

                var response = Client.SendAsync(message).GetAwaiter().GetResult();
                if (cookies.AcceptCookie() && response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                {
                    foreach (var setCookie in setCookies)
                    {
                        cookies.SetCookie(url, setCookie);
                    }
                }

                var location = response.Headers.Location;
                if ((int)response.StatusCode / 100 != 3 || location == null || redirects >= 10)
                {
                    return response;
                }

                url = new System.Uri(new System.Uri(url), location).AbsoluteUri;
                response.Dispose();
            }
        }

        /// <summary>
        /// Reads a page; false when the response was an attachment or no text and went to the download listener.
        /// </summary>
        private bool Read(string url, HttpResponseMessage response, out string content, out WebResourceResponse httpError)
        {
            var mimeType = response.Content.Headers.ContentType?.MediaType ?? "text/html";
            var disposition = response.Content.Headers.ContentDisposition;
            content = null;
            httpError = null;
            // Any successful non-text response, images included, goes to the download listener in
            // this stub, unlike Android's WebView, which shows images and other media it can
            // render.
            if (response.IsSuccessStatusCode && (disposition?.DispositionType == "attachment" || !(mimeType.StartsWith("text/") || mimeType.Contains("xml") || mimeType.Contains("json"))))
            {
                this.downloadListener?.OnDownloadStart(url, this.Settings.UserAgentString, disposition?.ToString(), mimeType, response.Content.Headers.ContentLength ?? -1);
                return false;
            }

            content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                httpError = new WebResourceResponse(mimeType, "utf-8", new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)))
                {
                    StatusCode = (int)response.StatusCode,
                    ReasonPhrase = response.ReasonPhrase,
                };
            }

            return true;
        }

        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }

        private sealed class Request : Java.Lang.Object, IWebResourceRequest
        {
            public Request(string url)
            {
                this.Url = Android.Net.Uri.Parse(url);
            }

            public Android.Net.Uri Url { get; }
        }
    }
}
