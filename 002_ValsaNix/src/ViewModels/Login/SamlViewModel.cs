/*
 * Drives a modal SAML sign-in web view. The constructor starts GetIDPURL, which asks the session
 * handler for the identity provider URL and sets Url and EndUrl. Setting EndUrl rebuilds
 * ShouldLoad. Setting Response completes the task from RetrieveSamlResponse. Cancel cancels that
 * task and pops the view, falling back to the startup page.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using VelreBex.Server.SessionHandler;
using VelreBex.Server.User;
using ValsaNix.Navigation;
using Microsoft.AppCenter.Analytics;
using PropertyChanged;
using Splat;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Login
{
	[AddINotifyPropertyChangedInterface]
    public class SamlViewModel : INavigationModel, IEnableLogger
    {
        /// <summary>
        /// Null until RetrieveSamlResponse runs, so a response or failure arriving earlier has no
        /// task to complete.
        /// </summary>
        private TaskCompletionSource<string> taskCompletionSource;

        public NavigationType NavigationType { get; } = NavigationType.Modal;

        public SamlViewModel(IUser user)
        {
            CancelCommand = new Command(async () =>
            {
                Analytics.TrackEvent("Saml - Cancelled");
                try
                {
                    // Throws if the source is null or already completed; the exception is only
                    // logged so the view is still popped.
                    taskCompletionSource.SetCanceled();
                }
                catch (Exception e)
                {
                    this.Log().Warn(e.Message);
                }
                try
                {
                    await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
                }
                catch (Exception e)
                {
                    Analytics.TrackEvent("Saml - Cancelled Failed");
                    this.Log().Warn(e.Message);
                    await Locator.Current.GetService<INavigationService>().NavigateTo<Startup.StartupViewModel>(
                        new Startup.StartupViewModel());
                }
            });
            Analytics.TrackEvent("Saml - Started");

            GetIDPURL(user);
        }


        public string Url { get; set; }
        public string EndUrl { get; set; }

        public string Response { get; set; }

        public ICommand CancelCommand { get; set; }
        public Func<System.Uri, bool> ShouldLoad { get; set; }

        public Task<string> RetrieveSamlResponse()
        {
            // Each call replaces the source, so only the most recently returned task receives the
            // response.
            taskCompletionSource = new TaskCompletionSource<string>();
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// PropertyChanged.Fody calls this when Response is set; SetResult throws if the task
        /// already finished.
        /// </summary>
        public void OnResponseChanged()
        {
            Analytics.TrackEvent("Saml - Got response");
            taskCompletionSource?.SetResult(Response);
        }

        public void OnEndUrlChanged()
        {
            ShouldLoad = (url) =>
             {
                 if (EndUrl != null)
                 {
                     var mirroredUri = new Uri(EndUrl);
                     // Example: with EndUrl on port 443, a URL with the same host and port 443
                     // returns false whatever its path, while another host or port returns true.
                     if (url.Host == mirroredUri.Host &&
                         url.Port == mirroredUri.Port)
                     {
                         return false;
                     }
                 }
                 return true;
             };
        }

        [SuppressPropertyChangedWarnings]
        private async Task GetIDPURL(IUser user)
        {
            try
            {
                var idpUri = await Locator.Current.GetService<ISessionHandler>().RequestSamlAuthUrl(user);
                Url = idpUri.IdpUrl;
                EndUrl = user.Uri.AbsoluteUri;
            }
            catch (Exception e)
            {
                this.Log().Warn(e.Message);
                taskCompletionSource?.TrySetException(e);
            }
        }
    }
}
