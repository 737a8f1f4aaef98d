/*
 * A WebView that exposes the document address and MIME type as bindable properties, plus two
 * delegate slots, so a bound source can choose what to show and receive navigation results. The
 * constructor subscribes to the base Navigated event, and each completed navigation passes only
 * its WebNavigationResult to whatever DidNavigate holds. Every setter stores and notifies only
 * when the new value differs from the current one.
 */
using System;
using Tasks = System.Threading.Tasks;

using Xamarin.Forms;

namespace ValsaNix.Views.Document
{
    public class DocumentWebView : WebView
    {
        // Bindable property for passing url to webview
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(Uri), typeof(DocumentWebView), default(string), BindingMode.OneWay);

        public static readonly BindableProperty MimeTypeProperty =
            BindableProperty.Create(nameof(MimeType), typeof(string), typeof(DocumentWebView), default(string), BindingMode.OneWay);
		
        /// <summary>
        /// TwoWay mode lets a delegate assigned on the view side flow back to the bound source, as
        /// well as flow from the source to the view.
        /// </summary>
        public static readonly BindableProperty DidNavigateProperty =
            BindableProperty.Create(nameof(DidNavigate), typeof(Action<WebNavigationResult>), typeof(DocumentWebView), default(Action<WebNavigationResult>), BindingMode.TwoWay);
        public static readonly BindableProperty ReloadWebPageProperty =
            BindableProperty.Create(nameof(ReloadWebPage), typeof(Action), typeof(DocumentWebView), default(Action), BindingMode.TwoWay);

        public Uri Url
        {
            get => (Uri)GetValue(UrlProperty);
            set
            {
                // Uri overrides == to compare by value, so assigning a new Uri built from the same
                // string counts as unchanged and raises no notification.
                if (Url != value)
                {
                    SetValue(UrlProperty, value);
                    OnPropertyChanged(nameof(Url));
                }
            }
        }

        public string MimeType
        {
            get => (string)GetValue(MimeTypeProperty);
            set
            {
                // Ordinal comparison is case-sensitive: changing "application/pdf" to
                // "Application/PDF" counts as a change and is stored.
                if (!string.Equals(MimeType, value, StringComparison.Ordinal))
                {
                    SetValue(MimeTypeProperty, value);
                    OnPropertyChanged(nameof(MimeType));
                }
            }
        }
        public Action ReloadWebPage
        {
            get => (Action)GetValue(ReloadWebPageProperty);
            set
            {
                if (!object.Equals(ReloadWebPage, value))
                {
                    SetValue(ReloadWebPageProperty, value);
                    OnPropertyChanged(nameof(ReloadWebPage));
                }
            }
        }
		
        public Action<WebNavigationResult> DidNavigate
        {
            get => (Action<WebNavigationResult>)GetValue(DidNavigateProperty);
            set
            {
                // Delegate equality compares target and method, so reassigning the same method of
                // the same object is treated as no change.
                if (!object.Equals(DidNavigate, value))
                {
                    SetValue(DidNavigateProperty, value);
                    OnPropertyChanged(nameof(DidNavigate));
                }
            }
        }

        public DocumentWebView()
        {
            this.Navigated += OnNavigated;
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs args)
        {
            // If no callback is set, the result is dropped; the URL and source carried by the
            // event args are not passed on.
            DidNavigate?.Invoke(args.Result);
        }
    }
}
