/*
 * Lets a caller await a SAML logout page. Url holds the page to show, and Wait completes the first
 * time NavigatedCommand runs, since TrySetResult ignores later calls and ContinueWith drops the
 * bool result.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ValsaNix.Navigation;
using PropertyChanged;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Login
{
    [AddINotifyPropertyChangedInterface]
    public class SamlLogoutViewModel : INavigationModel
    {
        public SamlLogoutViewModel()
        {
            var completionSource = new TaskCompletionSource<bool>();
            Wait = completionSource.Task.ContinueWith(_ => { });
            NavigatedCommand = new Command(async () =>
            {
                completionSource.TrySetResult(true);
            });
        }

        public NavigationType NavigationType => NavigationType.Replace;

        public Uri Url { get; set; }

        public ICommand NavigatedCommand { get; private set; }

        public Task Wait { get; private set; }
    }
}
