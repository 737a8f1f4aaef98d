/*
 * A WebView for reports that carries the report address, several token strings, a cookie container
 * and a set of delegate slots that other code fills in to run script, zoom, load, reload, check
 * and toggle scrolling. Only PageTitle and NavigateToReportDocumentPage are bindable; the rest are
 * plain fields that raise PropertyChanged when they change. Each time a navigation completes, the
 * view asks GetPageTitle for the current title and stores it in PageTitle, which pushes it out to
 * the bound source. It then runs StartCheck if one is set.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace ValsaNix.Views.Report
{
    public class ReportWebView : WebView
    {

        /// <summary>
        /// In OneWayToSource mode the view writes the title and the binding copies it into the
        /// source; changes on the source side never flow back into the view.
        /// </summary>
        public static readonly BindableProperty PageTitleProperty =
            BindableProperty.Create(nameof(PageTitle), typeof(string), typeof(ReportWebView), default(string), BindingMode.OneWayToSource);
        /// <summary>
        /// TwoWay, so the navigation callback can be supplied by the bound source, or assigned on
        /// the view and pushed back to the source.
        /// </summary>
        public static readonly BindableProperty NavigateToReportDocumentPageProperty =
            BindableProperty.Create(nameof(NavigateToReportDocumentPage), typeof(Func<Uri, string, Task>), typeof(ReportWebView), default(Func<Uri, string, Task>), BindingMode.TwoWay);

        /// <summary>
        /// This is a plain backing field rather than a bindable property, so it can't be the target
        /// of a data binding. Code must assign it directly, and PropertyChanged listeners learn of
        /// the change by name.
        /// </summary>
        private string reportURL;
        public string ReportURL
        {
            get => reportURL;
            set
            {
                if (!string.Equals(reportURL, value, StringComparison.Ordinal))
                {
                    reportURL = value;
                    OnPropertyChanged(nameof(ReportURL));
                }
            }
        }

        private string token;
        public string Token
        {
            get => token;
            set
            {
                if (!string.Equals(token, value, StringComparison.Ordinal))
                {
                    token = value;
                    OnPropertyChanged(nameof(Token));
                }
            }
        }

        private string jdxToken;
        /// <summary>
        /// The session token of the signed-in user.
        /// </summary>
        public string JdxToken
        {
            get => jdxToken;
            set
            {
                if (!string.Equals(jdxToken, value, StringComparison.Ordinal))
                {
                    jdxToken = value;
                    OnPropertyChanged(nameof(JdxToken));
                }
            }
        }

        private string velvodorToken;
        public string VelvodorToken
        {
            get => velvodorToken;
            set
            {
                if (!string.Equals(velvodorToken, value, StringComparison.Ordinal))
                {
                    velvodorToken = value;
                    OnPropertyChanged(nameof(VelvodorToken));
                }
            }
        }

        public Func<Uri, string, Task> NavigateToReportDocumentPage
        {
            get => (Func<Uri, string, Task>)GetValue(NavigateToReportDocumentPageProperty);
            set
            {
                if (!object.Equals(NavigateToReportDocumentPage, value))
                {
                    SetValue(NavigateToReportDocumentPageProperty, value);
                    OnPropertyChanged(nameof(NavigateToReportDocumentPage));
                }
            }
        }

        /// <summary>
        /// Takes the script text and a JSReqstType and yields the result string asynchronously.
        /// Like the other delegate slots below, assigning it only stores it and raises
        /// PropertyChanged.
        /// </summary>
        private Func<string, JSReqstType, Task<string>> evaluateScriptAsync;
        public Func<string, JSReqstType, Task<string>> EvaluateScriptAsync
        {
            get => evaluateScriptAsync;
            set
            {
                if (!object.Equals(evaluateScriptAsync, value))
                {
                    evaluateScriptAsync = value;
                    OnPropertyChanged(nameof(EvaluateScriptAsync));
                }
            }
        }

        private Func<int, object> zoomElement;
        public Func<int, object> ZoomElement
        {
            get => zoomElement;
            set
            {
                if (!object.Equals(zoomElement, value))
                {
                    zoomElement = value;
                    OnPropertyChanged(nameof(ZoomElement));
                }
            }
        }

        private Func<string> getPageTitle;
        /// <summary>
        /// Must be assigned before the first navigation completes, because OnNavigated calls it
        /// without a null check.
        /// </summary>
        public Func<string> GetPageTitle
        {
            get => getPageTitle;
            set
            {
                if (!object.Equals(getPageTitle, value))
                {
                    getPageTitle = value;
                    OnPropertyChanged(nameof(GetPageTitle));
                }
            }
        }

        private Action loadReport;
        public Action LoadReport
        {
            get => loadReport;
            set
            {
                if (!object.Equals(loadReport, value))
                {
                    loadReport = value;
                    OnPropertyChanged(nameof(LoadReport));
                }
            }
        }

        private Action reloadWebPage;
        public Action ReloadWebPage
        {
            get => reloadWebPage;
            set
            {
                if (!object.Equals(reloadWebPage, value))
                {
                    reloadWebPage = value;
                    OnPropertyChanged(nameof(ReloadWebPage));
                }
            }
        }

        private Action webViewConfigurationFinished;
        public Action WebViewConfigurationFinished
        {
            get => webViewConfigurationFinished;
            set
            {
                if (!object.Equals(webViewConfigurationFinished, value))
                {
                    webViewConfigurationFinished = value;
                    OnPropertyChanged(nameof(WebViewConfigurationFinished));
                }
            }
        }

        private Action startCheck;
        public Action StartCheck
        {
            get => startCheck;
            set
            {
                if (!object.Equals(startCheck, value))
                {
                    startCheck = value;
                    OnPropertyChanged(nameof(StartCheck));
                }
            }
        }

        private Action<bool> enableScrolling;
        public Action<bool> EnableScrolling
        {
            get => enableScrolling;
            set
            {
                if (!object.Equals(enableScrolling, value))
                {
                    enableScrolling = value;
                    OnPropertyChanged(nameof(EnableScrolling));
                }
            }
        }

        /// <summary>
        /// The constructor fills this with an empty container, so it starts non-null, but the
        /// setter still accepts null or a replacement.
        /// </summary>
        private CookieContainer cookies;
        public CookieContainer Cookies
        {
            get => cookies;
            set
            {
                if (!object.Equals(cookies, value))
                {
                    cookies = value;
                    OnPropertyChanged(nameof(Cookies));
                }
            }
        }

        public string PageTitle
        {
            get
            {
                return (string)GetValue(PageTitleProperty);
            }
            set
            {
                // An unchanged title, such as the same string read again after a reload, is
                // neither stored again nor announced a second time.
                if (!string.Equals(PageTitle, value, StringComparison.Ordinal))
                {
                    SetValue(PageTitleProperty, value);
                    OnPropertyChanged(nameof(PageTitle));
                }
            }
        }

        public ReportWebView()
        {
            // Assigned through the property setter; since the field starts null, this counts as a
            // change and raises PropertyChanged for Cookies.
            Cookies = new CookieContainer();
            this.Navigated += OnNavigated;
        }
        /// <summary>
        /// Public, so it can also be called directly to refresh the title and rerun the check
        /// without a real navigation.
        /// </summary>
        public void OnNavigated(object sender, WebNavigatedEventArgs args)
        {
            // The title is read first so PageTitle is current before StartCheck runs; if
            // GetPageTitle returns null, the title becomes null.
            this.PageTitle = GetPageTitle();
            StartCheck?.Invoke();
        }

    }
}
