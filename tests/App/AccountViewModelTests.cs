/*
 * Drives AccountViewModel's save command with one wrong entry at a time. For each case it checks
 * that the alert names the wrong entry, that only that entry is marked, and that no account is
 * stored. A final valid save must store the account and make it active. Forms, the in-memory
 * secure cache, Splat's locator and the dialog responder are all set up before the view model is
 * built.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;
using Splat;
using ValsaNix.Models.Account;
using ValsaNix.Models.Settings;
using ValsaNix.ViewModels.Account;
using Xamarin.Forms;
using Xunit;

namespace Tests.App
{
    public class AccountViewModelTests
    {
        [Fact]
        public async Task SavingValidatesTheEntriesAndStoresOnlyAValidAccount()
        {
            FormsTestPlatform.Start();
            BlobCache.Secure = new InMemoryBlobCache(BlobCache.TaskpoolScheduler);
            // The manager gets null for both constructor arguments and is initialized over the
            // in-memory cache before it is registered.
            var accountManager = new AccountManager(null, (IEncryptionProvider)null);
            await accountManager.Initialize(new FormsDeviceWrapper());
            // Both managers are registered with Splat's locator before the view model is created.
            Locator.CurrentMutable.RegisterConstant<IAccountManager>(accountManager);
            Locator.CurrentMutable.RegisterConstant<IAccountSettingManager>(new AccountSettingManager());

            var alert = new TaskCompletionSource<AlertConfig>();
            // Stands in for the dialog: it completes the current alert source with the config
            // shown. TrySetResult ignores any further alert in the same case.
            UserDialogs.AlertResponder = config =>
            {
                alert.TrySetResult(config);
                return Task.CompletedTask;
            };
            var saved = new TaskCompletionSource<Account>();
            // The command given to the view model receives the saved account, so completing saved
            // lets the test await a successful save.
            var viewModel = new AccountViewModel(null, false, new Command(account => saved.TrySetResult((Account)account)));

            // Each case leaves one entry wrong: the save shows the error, marks the entry and stores nothing.
            var cases = new (string Name, string Url, string User, AccountEntryCellModel Wrong)[]
            {
                (" ", "http://127.0.0.1:8080", "user", viewModel.NameModel),
                ("Local", "", "user", viewModel.UrlModel),
                ("Local", "127.0.0.1 server", "user", viewModel.UrlModel),
                ("Local", "ftp://127.0.0.1", "user", viewModel.UrlModel),
                ("Local", "http://127.0.0.1:8080", "", viewModel.UserNameModel),
            };
            foreach (var (name, url, user, wrong) in cases)
            {
                // A new source for each case, so each wait sees that case's alert and not the
                // previous one.
                alert = new TaskCompletionSource<AlertConfig>();
                viewModel.NameModel.Value = name;
                viewModel.UrlModel.Value = url;
                viewModel.UserNameModel.Value = user;
                viewModel.SaveAccountCommand.Execute(null);

                // The alert message must contain the title of the wrong entry. WaitAsync fails the
                // test after five seconds instead of hanging when no alert comes.
                Assert.Contains(wrong.Title, (await alert.Task.WaitAsync(TimeSpan.FromSeconds(5))).Message);
                Assert.True(wrong.HasValidationError);
                // Exactly one entry is marked, so marks left from the previous case must be
                // cleared by each new save.
                Assert.Equal(1, new[] { viewModel.NameModel, viewModel.UrlModel, viewModel.UserNameModel }.Count(entry => entry.HasValidationError));
                Assert.Equal(0, accountManager.NumberAccounts);
                Assert.False(saved.Task.IsCompleted);
            }

            // Only the user name changes from the last case, which already had the name "Local"
            // and a valid http address, so all three entries are now valid.
            viewModel.UserNameModel.Value = "user";
            viewModel.SaveAccountCommand.Execute(null);
            var stored = await saved.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(1, accountManager.NumberAccounts);
            Assert.Equal("http://127.0.0.1:8080", (await accountManager.GetActiveAccount()).Url);
            Assert.Equal(stored.Identifier, accountManager.ActiveAccount.Identifier);
        }
    }
}
