namespace ValsaNix.Droid.CustomRenderers.Helpers
{
    using System;
    using Android.Content;
    using Android.OS;
    using Android.Webkit;
    using ValsaNix.Views.Report;
    using Splat;
    using Xamarin.Essentials;
    using Xamarin.Forms.Platform.Android;
    using static Android.Webkit.WebChromeClient;
    using Result = Android.App.Result;
    using View = Android.Views.View;

    /// <summary>
    /// Web client that is used to override js functions.
    /// </summary>
    public class ReportWebViewChromeClient : Android.Webkit.WebChromeClient, IEnableLogger
    {
        private readonly Context context;

        private IValueCallback openFileCallback;

        public ReportWebViewChromeClient(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Called when window.open() is invoked by this WebView.
        /// </summary>
        /// <param name="view">
        /// The WebView from which the request for a new window originated.
        /// </param>
        /// <param name="isDialog">
        /// True if the new window should be a dialog, rather than a full-size window.
        /// </param>
        /// <param name="isUserGesture">
        /// True if the request was initiated by a user gesture, such as the user clicking a link.
        /// </param>
        /// <param name="resultMsg">
        /// The message to send when once a new WebView has been created. resultMsg.obj is a WebView.WebViewTransport object.
        /// This should be used to transport the new WebView, by calling WebView.WebViewTransport.setWebView(WebView).
        /// </param>
        /// <returns>
        /// True if the host application wants to handle the request to create a window, false otherwise.
        /// </returns>
        public override bool OnCreateWindow(Android.Webkit.WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            try
            {
                // A 1x1 off-screen WebView receives the window.open target. Its client then
                // decides whether the URL goes to the main view, the browser or a download.
                var dummyWebView = new DummyWebView(context);
                dummyWebView.Layout(0, 0, 1, 1);
                dummyWebView.LoadOnMainWebView = (url) =>
                {
                   ((view?.Parent as ReportWebViewRenderer)?.Control)?.LoadUrl(url);
                };
                dummyWebView.SetBackgroundColor(Android.Graphics.Color.Transparent);
                // A null renderer switches CustomWebViewClient into pop-up routing mode.
                var customWebViewClient = new CustomWebViewClient(this.context, null);
                var parent = view.Parent;
                customWebViewClient.ReportWebView = (parent as ReportWebViewRenderer)?.Element as ReportWebView;
                dummyWebView.SetWebViewClient(customWebViewClient);
                var downloadListner = new DownloadListner(this.context);
                downloadListner.ReportWebView = (parent as ReportWebViewRenderer)?.Element as ReportWebView;
                dummyWebView.SetDownloadListener(downloadListner);
                // The transport must be set before SendToTarget, or WebView has no window to load
                // into.
                var transport = (Android.Webkit.WebView.WebViewTransport)resultMsg.Obj;
                transport.WebView = dummyWebView;
                resultMsg.SendToTarget();
                return true;
            }
            catch (System.Exception)
            {
                // Returning false makes WebView ignore the window request.
                return false;
            }
        }

        /// <summary>
        /// Inform the host application that the file chooser should be opened.
        /// </summary>
        /// <param name="webView">
        /// The WebView that initiated the file picker by calling this method.
        /// </param>
        /// <param name="filePathCallback">
        /// Invoke this callback to supply the new file path.
        /// </param>
        /// <param name="fileChooserParams">
        /// Describes the mode of file chooser to be opened.
        /// </param>
        /// <returns>
        /// True if the intent is launched.
        /// </returns>
        public override bool OnShowFileChooser(
            Android.Webkit.WebView webView,
            IValueCallback filePathCallback,
            FileChooserParams fileChooserParams)
        {
            // The callback must get exactly one OnReceiveValue call, even an empty array, or
            // WebView will not open the chooser again. Every exit path below answers it and clears
            // it.
            this.openFileCallback = filePathCallback;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                try
                {
                    var intent = fileChooserParams.CreateIntent();
                    (this.context as MainActivity).StartActivity(intent, this.OnActivityResult);
                }
                catch (System.Exception ex)
                {
                    this.Log().Warn("Exception in OnShowFileChooser: " + ex.Message);

                    // If we can't handle the operation we reset the callback
                    this.openFileCallback?.OnReceiveValue(new Android.Net.Uri[] { });
                    this.openFileCallback = null;
                    return false;
                }
            }
            else
            {
                // Before Lollipop no chooser is offered and the callback is left unanswered.
                return false;
            }

            return true;
        }

        /// <summary>
        /// A callback method invoked by launching the intent from OnshowFileChooser.
        /// </summary>
        /// <param name="requestCode">The current request code of the operation.</param>
        /// <param name="resultCode">The resukt code received from the operation.</param>
        /// <param name="intent">An intent object to be used as a return value.</param>
        private void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            try
            {
                if (intent != null)
                {
                    // A cancelled picker or one with no data answers with an empty array. Only one
                    // selected file, from intent.Data, is returned.
                    var isResultSuccessfull = intent != null && resultCode == Result.Ok;
                    Android.Net.Uri fileUri = isResultSuccessfull ? intent.Data : null;
                    if (fileUri != null)
                    {
                        this.openFileCallback?.OnReceiveValue(new Android.Net.Uri[] { fileUri });
                    }
                    else
                    {
                        this.openFileCallback?.OnReceiveValue(new Android.Net.Uri[] { });
                    }

                    this.openFileCallback = null;
                }
                else
                {
                    this.openFileCallback?.OnReceiveValue(new Android.Net.Uri[] { });
                    this.openFileCallback = null;
                }
            }
            catch (System.Exception ex)
            {
                this.Log().Warn("Exception in OnActivityResult: " + ex.Message);

                // If we can't handle the operation we reset the callback
                this.openFileCallback?.OnReceiveValue(new Android.Net.Uri[] { });
                this.openFileCallback = null;
            }
        }
    }
}
