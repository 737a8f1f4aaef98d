using Equ;
using VelreBex;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.UnifiedView;
using VelreBex.UnifiedView.Model;
using VelreBex.UnifiedView.Request;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Settings.Cells;
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Splat;
using Xamarin.Forms;
using VelreBex.Resource;
using VelreBex.Server.SessionHandler;
using VelreBex.Server.User;
using StoredView = VelreBex.UnifiedView.Model.StoredView;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
	/// <inheritdoc />
	/// <summary>
	/// Defines a standard view model for a stored view.
	/// </summary>
	[AddINotifyPropertyChangedInterface]
	public class EditStoredViewViewModel : INavigationModel, IEnableLogger
	{
		/// <summary>
		/// The cell model for the title of the stored view.
		/// </summary>
		private AccountEntryCellModel nameCellModel;

		/// <summary>
		/// The cell model for the description of the stored view.
		/// </summary>
		private AccountEntryCellModel descriptionCellModel;

		/// <summary>
		/// The cell model for the write access of the stored view.
		/// </summary>
		private PickerCellModel writeAccessCellModel;

		/// <summary>
		/// The edit view model which holds the current view.
		/// </summary>
		private EditViewModel editViewModel;

		/// <summary>
		/// The stored view which is going to be saved.
		/// </summary>
		private StoredView storedView;

		/// <summary>
		/// Marks whether the view has already been dismissed.
		/// </summary>
		private bool isViewDismissed = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditStoredViewViewModel"></see> class.
		/// </summary>
		/// <param name="editViewModel">An instance of an edit view model.</param>
		public EditStoredViewViewModel(EditViewModel editViewModel)
		{
			// Throws if Details has no View entry. If the value is not a UnifiedView, storedView
			// and Sections stay null and Save does nothing.
			var viewDetail = editViewModel.Details[Detail.Identifier.View];
			if (viewDetail.Value is UnifiedView view)
			{
				this.editViewModel = editViewModel;
				// This gives a new guid to the view object held in Details, so the edit view
				// model's current view changes identity too.
				view.Guid = ViewCommon.GenerateGuid();
				this.storedView = new StoredView
				{
					Name = this.editViewModel.Name,
					DescriptionText = string.Empty,
					IsGlobal = false,
					View = view
				};
				// Must run after storedView is set, because the cell handlers read and write it.
				UpdateCells();
			}

			// Bind Commands
			CancelCommand = new Command(async () => await Cancel());
			SaveCommand = new Command(async () => await Save(), () => IsSaveEnable);
		}

		/// <summary>
		/// Gets the sections which contain the views ui elements.
		/// </summary>
		public IList<ITableSectionModel> Sections { get; private set; }

		/// <summary>
		/// This method returns the navigation type.
		/// </summary>
		public NavigationType NavigationType => NavigationType.Modal;

		/// <summary>
		/// This value signals if the save button should be visible or not.
		/// </summary>
		public bool IsSaveEnable { get; private set; } = false;

		/// <summary>
		/// Called by Fody when IsSaveEnable changes; the save button follows the command's CanExecute.
		/// </summary>
		private void OnIsSaveEnableChanged()
		{
			(SaveCommand as Command)?.ChangeCanExecute();
		}

		/// <summary>
		/// Gets or sets the cancel command for the cancel button in the navigation bar.
		/// </summary>
		public ICommand CancelCommand { get; private set; }

		/// <summary>
		/// Gets or sets the save command for the save button in the navigation bar.
		/// </summary>
		public ICommand SaveCommand { get; private set; }

		/// <summary>
		/// Gets or sets a bool indicator which marks the current state of the requests as GetInformation method.
		/// </summary>
		public bool IsIndicatorEnable { get; private set; } = false;

		/// <summary>
		/// This method initializes the cells.
		/// </summary>
		private void UpdateCells()
		{
			var sectionList = new List<ITableSectionModel>();

			this.nameCellModel = new AccountEntryCellModel
			{
				Placeholder = "Title",
				Value = string.IsNullOrEmpty(storedView.Name) ? string.Empty : storedView.Name
			};
			// Runs on every property change of the cell. Save is enabled only for a non-empty
			// title; a prefilled name enables it right away.
			this.nameCellModel.PropertyChanged += (s, e) =>
			{
				storedView.Name = this.nameCellModel.Value;
				if (!string.IsNullOrEmpty(this.nameCellModel.Value))
				{
					IsSaveEnable = true;
				}
				else
				{
					IsSaveEnable = false;
				}
			};
			IsSaveEnable = !string.IsNullOrEmpty(this.nameCellModel.Value);

			this.descriptionCellModel = new AccountEntryCellModel()
			{
				Placeholder = "Description"
			};
			this.descriptionCellModel.PropertyChanged += (s, e) =>
			{
				storedView.DescriptionText = this.descriptionCellModel.Value;
			};

			this.writeAccessCellModel = new PickerCellModel
			{
				Elements = new List<string>()
				{
					VelreBex.Resx.AppResources.StoredView_SectionTitle_Private,
					VelreBex.Resx.AppResources.StoredView_SectionTitle_Global
				},
				SelectedIndex = 0,
				Title = VelreBex.Resx.AppResources.Edit_Stored_View_WriteAccess
			};
			this.writeAccessCellModel.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName.Equals("SelectedIndex") && s is PickerCellModel picker)
				{
					// Index 0 is Private and 1 is Global, matching the Elements order above; any
					// other index makes the view shared.
					storedView.IsGlobal = picker.SelectedIndex == 0 ? false : true;
				}
			};

			sectionList.Add(new TableSectionModel
			{
				Cells = new List<ITableCellModel>
				{
					nameCellModel,
					descriptionCellModel,
					this.writeAccessCellModel
				}
			});
			Sections = sectionList;
		}

		/// <summary>
		/// An async method which indicates that the user wants to save the current in app view as stored view.
		/// </summary>
		private async Task Save()
		{
			/* Check if the current entered data is valid and an "real" unified view exists. */
			if (this.storedView is StoredView storedView &&
				storedView.View is UnifiedView view &&
				editViewModel.RemoteServer.User is ZalvonixUser user)
			{
				// Save is disabled while the request runs, so a second tap cannot send it again.
				IsIndicatorEnable = true;
				IsSaveEnable = false;

				/* Wrap the request paramaters. */
				var saveViewRequest = new SaveStoredViewRequest
				{
					User = storedView.IsGlobal ? null : user.Username,
					Database = view.Database,
					Cube = view.Cube,
					Description = string.IsNullOrEmpty(storedView.DescriptionText) ? " " : storedView.DescriptionText,
					Name = storedView.Name,
					View = storedView.ViewContent,
					RootId = editViewModel.RemoteServer.User.RootId
				};

				// The request omits the user name for a shared view and sends a single space for
				// an empty description.
				try
				{
					/* Perform the RESTful request. */
					var response = await editViewModel.RemoteServer.FetchRequest(saveViewRequest) as SaveStoredViewResponse;
					var stored = editViewModel.Details[Detail.Identifier.StoredViews].Value;

					/* Check whether the stored views are available as a list. */
					if (stored is IList<StoredView> storedViewList)
					{
						// Update the global detail variable
						storedViewList.Add(storedView);
						// The list is changed in place and then handed to Update again. If the
						// detail is not a list, it is left as is and the dialog still closes.
						editViewModel.Update(new Detail(details: storedViewList), Detail.Identifier.StoredViews);
						editViewModel.SetView(storedView.View);
					}

					// Change state of the indicaotr and the save button.
					IsIndicatorEnable = false;
					IsSaveEnable = true;

					// Dismiss the view without further actions.
					await DismissTheView();
					// This runs after the dialog is dismissed. Only the cache servers are
					// reloaded, and a failure here still reaches the catch below.
					if(editViewModel.RemoteServer.BackEndVersion == BackEndVersion.V2)
					{
						var retrieveStoredViewRequest = new RetrieveStoredView
						{
							RootId = editViewModel.RemoteServer.User.RootId,
							StoredViewId = storedView.Guid
						};
						Base item = await editViewModel.RemoteServer.FetchRequest(retrieveStoredViewRequest);
						if (editViewModel.RemoteServer?.ItemResource is IResource<Group> resource)
						{
							await resource.Reload(true,
								resource.Servers.Where(s => s is VelreBex.Cache.Server.ICacheServer).ToArray());
						}
					}
				}
				catch (Exception e)
				{
					// Failures are only logged. The button state is reset even if the dialog is
					// already dismissed.
					IsIndicatorEnable = false;
					IsSaveEnable = true;
					this.Log().Info(e.Message);
				}
			}
		}

		/// <summary>
		/// Dismisses the view.
		/// </summary>
		private async Task Cancel()
		{
			await DismissTheView();
		}

		/// <summary>
		/// Dismisses the view if the operation has not been called before.
		/// </summary>
		/// <returns></returns>
		private async Task DismissTheView()
		{
			if (!this.isViewDismissed)
			{
				// Set before the await, so a Cancel or a second save during navigation does not
				// navigate back twice.
				this.isViewDismissed = true;
				await Splat.Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
			}
		}
	}
}
