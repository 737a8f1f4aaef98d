/*
 * Hosts the SAML sign-in web view and, each time a navigation starts, scans the loaded page's HTML
 * for a SAMLResponse form value and stores it on the view model. The view model's ShouldLoad
 * predicate can veto a navigation. Initialize turns off mixed HTTP/HTTPS content on Android.
 */
using System;
using System.Text.RegularExpressions;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Login;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Resx = VelreBex.Resx.AppResources;

namespace ValsaNix.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SamlAuthPage : ContentPage, IEnableLogger, INavigationView<SamlViewModel>
    {
        private SamlViewModel _viewModel;

        public SamlAuthPage()
        {
            InitializeComponent();

            // Subscribing here means every navigation triggers the scan, including the first page
            // load.
            Browser.Navigating += OnBrowserNavigating;
            Cancel.Text = Resx.Account_BarButtonTitle_Cancel;
            Title = Resx.SAML_Authentication;
        }

        public SamlViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Skips both the assignment and the change notification when the same view model
                // is set again.
                if (Equals(_viewModel, value))
                    return;
                _viewModel = value;
                OnPropertyChanged();
            }
        }

        public System.Threading.Tasks.Task Initialize()
        {
            Browser.On<Xamarin.Forms.PlatformConfiguration.Android>().SetMixedContentMode(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.MixedContentHandling.NeverAllow);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private async void OnBrowserNavigating(object sender, WebNavigatingEventArgs e)
        {
            // With no predicate, every URL is allowed and only the scan runs.
            if (ViewModel.ShouldLoad != null)
            {
                var url = new Uri(e.Url);

                // Cancel is set before the first await, while the handler is still running
                // synchronously for the web view.
                if (!ViewModel.ShouldLoad(url)) e.Cancel = true;
            }

            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    var counter = 0;

                    // Polls at most 10 times, 500 ms apart (about 5 s), until a body exists. A
                    // null script result makes bool.Parse throw, which the catch below logs.
                    while (bool.Parse(await Browser.EvaluateJavaScriptAsync("document.body == null")) && counter < 10)
                    {
                        counter++;
                        // Task.Delay yields rather than blocking the calling thread like
                        // Thread.Sleep.
                        await System.Threading.Tasks.Task.Delay(500);
                    }
                }

                var body = await Browser.EvaluateJavaScriptAsync("document.body.innerHTML");
                // The lookbehind and lookahead return only the attribute text. Quotes are matched
                // as backslash-escaped because the HTML comes back as an escaped string.
                var pattern1 = @"(?<=SAMLResponse\\\"" value=\\\"").*?(?=\\\"")";
                // Covers markup where type="hidden" sits between the name and the value.
                var pattern2 = @"(?<=SAMLResponse\\\"" type=\\\""hidden\\\"" value=\\\"").*?(?=\\\"")";
                var patterns = new System.Collections.Generic.List<string>
                {
                    pattern1,
                    pattern2
                };

                // The first pattern that matches wins, and later patterns are not tried.
                foreach (var pattern in patterns)
                {
                    var regex = new Regex(pattern);
                    var match = regex.Match(body ?? string.Empty);

                    if (match.Success)
                    {
                        // Strips the literal backslash-r-backslash-n text sequences left in the
                        // escaped value.
                        ViewModel.Response = match.Value.Replace("\\r\\n", string.Empty);
                        this.Log().Debug("Saml response received");
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so Response keeps its earlier value.
                this.Log().Warn($"Exception occured: {exception}");
            }
        }
    }
}
