/*
 * Backs a modal account picker. Choosing an account closes the picker, makes it the active
 * account, clears the owner's IsAccountListOpen flag and runs its LoginCommand with that account.
 * Creating or editing pushes an AccountViewModel whose NavigateSavedCommand pops it again on save.
 * Deleting asks first, removes the account and its settings, and goes to the landing page once
 * none remain.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using Acr.UserDialogs;
using VelreBex.Resx;
using ValsaNix.Extensions;
using ValsaNix.Models.Account;
using ValsaNix.Models.Settings;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.LandingPage;
using ValsaNix.ViewModels.Startup;
using Microsoft.AppCenter.Analytics;
using PropertyChanged;
using Splat;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Login
{
	[AddINotifyPropertyChangedInterface]
	public class AccountListViewModel : INavigationModel, IEnableLogger
	{
		/// <summary>
		/// Device abstraction handed to AsyncCommand; when the constructor gets null it falls back
		/// to a new FormsDeviceWrapper.
		/// </summary>
		IXamarinFormsDevice formsDevice;

		public NavigationType NavigationType { get; } = NavigationType.Modal;

		public AccountListViewModel(IXamarinFormsDevice formsDevice = null)
		{
			this.formsDevice = formsDevice ?? new FormsDeviceWrapper();

			// Managers are resolved once from the Splat locator here, so they must be registered
			// before this view model is built.
			AccountManager = Locator.Current.GetService<IAccountManager>();
			AccountSettingManager = Locator.Current.GetService<IAccountSettingManager>();
			ItemSelectedCommand = new AsyncCommand(ItemSelectedAsync, this.formsDevice);
			CreateNewAccountCommand = new Command(CreateNewAccount);
			EditCommand = new Command(EditAccount);
			DeleteCommand = new Command(DeleteAccount);
			CancelCommand = new Command(Cancel);
		}

		/// <summary>
		/// Owner login view model; ItemSelectedAsync dereferences it, so it must be set before an
		/// account is chosen.
		/// </summary>
		public LoginViewModel LoginViewModel { get; set; }
		public IAccountManager AccountManager { get; set; }
		public IAccountSettingManager AccountSettingManager { get; set; }

		public ICommand CreateNewAccountCommand { get; set; }
		public ICommand ItemSelectedCommand { get; set; }
		public ICommand EditCommand { get; set; }
		public ICommand DeleteCommand { get; set; }
		public ICommand CancelCommand { get; set; }

		public string EditText => AppResources.Account_Edit;
		public string DeleteText => AppResources.Account_Delete;

		/// <summary>
		/// Shows an alert titled with the navigation-failure text; a null or empty message shows
		/// nothing.
		/// </summary>
		internal async Task AlertMessage(string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				AlertConfig config = new AlertConfig
				{
					Title = AppResources.Navigation_Failing_Error,
					Message = message
				};
				await UserDialogs.Instance.AlertAsync(config);
			}
		}

		/// <summary>
		/// Arguments that are not an Account are ignored. The picker is popped first, then the
		/// account is made active, and only after both awaits does the login command run.
		/// </summary>
		private async Task ItemSelectedAsync(object args)
		{
			if (args is ValsaNix.Models.Account.Account account)
			{
				await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
                await AccountManager.SetActiveAccount(account);
				this.LoginViewModel.IsAccountListOpen = false;
				this.LoginViewModel.LoginCommand.Execute(account);
			}
		}

		private async void CreateNewAccount()
		{
			Analytics.TrackEvent("Account List - Create Account");

            // Create accountviewmodel 
            AccountViewModel viewModel = new AccountViewModel();

            //Get saved command to react on e.g. if saving was successfull.
            viewModel.NavigateSavedCommand = new Command(async (account) =>
            {
                //try to navigate back to account list when account was saved
                try
                {
                    // On save the editor is popped, returning to this list; a failure is logged
                    // and alerted instead of escaping the command.
                    await Locator.Current.GetService<INavigationService>().NavigateBackFrom(viewModel);
                }
                catch (Exception e)
                {
                    this.Log().Warn("Exception: " + e);
                    AlertMessage(e.Message);
                }
            });

            // Navigate to account view model
            try
            {
                // A failure to push the editor is logged and shown in an alert.
                await viewModel.NavigateTo();
            }
            catch (Exception e)
            {
                this.Log().Warn("Exception: " + e);
                AlertMessage(e.Message);
            }
		}

		private async void EditAccount(object args)
		{
			Analytics.TrackEvent("Account List - Edit Account");

			// Get account 
			if (args is ValsaNix.Models.Account.Account account)
			{
				// Reloads the account by its Identifier and passes that result, not the selected
				// list item, to the editor.
				var accountWithCredentials = await AccountManager.GetAccount(account.Identifier);

				// Create accountviewmodel for editting
				AccountViewModel viewModel = new AccountViewModel(accountWithCredentials);
				// Unlike the create flow, this save handler takes no parameter; it pops the editor
				// with the same log-and-alert handling.
				viewModel.NavigateSavedCommand = new Command(async () =>
				{
                    //try to navigate back to previous list
                    try
                    {
                        await Locator.Current.GetService<INavigationService>().NavigateBackFrom(viewModel);
                    }
                    catch (Exception e)
                    {
                       this.Log().Warn("Exception: " + e);
                        AlertMessage(e.Message);
                    }
				});

                // Navigate to account view model
                try
                {
                    await viewModel.NavigateTo();
                }
                catch (Exception e)
                {
                    this.Log().Warn("Exception: " + e);
                    AlertMessage(e.Message);
                }
                
			}
		}

		private async void DeleteAccount(object args)
		{
			Analytics.TrackEvent("Account List - Delete Account");

			// Get account to delete
			if (args is ValsaNix.Models.Account.Account account)
			{
				// Show confirmation first
				ConfirmConfig config = new ConfirmConfig
				{
					Title = AppResources.Account_Delete_Title + " " + account.Name + "?",
					Message = AppResources.Account_Delete_Message,
					OkText = AppResources.Account_Delete_Delete,
					CancelText = AppResources.Account_Delete_Cancel
				};
				// The title joins the delete title, the account name and a question mark; nothing
				// is removed unless the user confirms.
				bool allowed = await Locator.Current.GetService<IUserDialogs>().ConfirmAsync(config);

				if (allowed)
				{
					// Delete
					await AccountManager.DeleteAccount(account.Identifier);
					// Settings keyed by the same Identifier are removed alongside the account.
					AccountSettingManager.DeleteAccountSetting(account.Identifier);

					// Go home if there are no accounts left
					if (AccountManager.NumberAccounts == 0)
					{
						// With zero accounts left, navigation moves to a new landing page.
						Analytics.TrackEvent("Account List - Returning to Landing");
						await Locator.Current.GetService<INavigationService>().NavigateTo<LandingPageViewModel>(new LandingPageViewModel());
					}
				}
			}
		}

		/// <summary>
		/// Pops the picker; if that throws, the error is logged and navigation falls back to a new
		/// startup page.
		/// </summary>
		private async void Cancel()
		{
			try
			{
				await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
			}
			catch (Exception e)
			{
				this.Log().Warn("Exception: " + e);
				await Locator.Current.GetService<INavigationService>().NavigateTo<StartupViewModel>(new StartupViewModel());
			}
		}
	}
}
