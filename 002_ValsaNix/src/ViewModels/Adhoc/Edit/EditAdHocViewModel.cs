/*
 * Drives a table form for creating or editing an ad hoc report or a stored view, and saves the
 * result. UpdateCells builds every cell model, wires edits from the cells into a shared
 * EditViewModel, and wires that model's property changes and detail-load states back into the
 * cells. Each such change re-runs EnableToolbarButtonsAndCells, which gates the save command and
 * the create-stored-view cell. Save then either hands the finished view to ViewChangedAction or
 * sends a save request, reloads the cache servers and opens the stored item through OpenItem. The
 * report type fixed in each constructor decides which sections appear, the page texts and the save
 * path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using VelreBex.Cache.Server;
using VelreBex.Helper;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Resx;
using VelreBex.Server;
using VelreBex.Server.User;
using VelreBex.UnifiedView;
using VelreBex.UnifiedView.Request;
using VelreBex.UnifiedView.Model;
using ValsaNix.Models.Account;
using ValsaNix.Navigation;
using ValsaNix.Utils;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Adhoc.Edit.Cells;
using ValsaNix.ViewModels.Settings.Cells;
using PropertyChanged;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using StoredView = VelreBex.Model.Item.StoredView;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
	/// <summary>
	/// The attribute weaves change notification into the public properties, so setting
	/// DoneButtonText, PageTitle or CreateButtonEnable raises PropertyChanged for bound views.
	/// </summary>
	[AddINotifyPropertyChangedInterface]
	public class EditAdHocViewModel : INavigationModel, IEnableLogger
	{
		readonly IRemoteServer remoteServer;
		readonly EditViewModel editViewModel;
		readonly UnifiedView unifiedView;
		/// <summary>
		/// Non-null for a stored view; in the ad hoc create path it stays null.
		/// </summary>
		readonly StoredView storedView;

		/// <summary>
		/// Set only after LoadDatabase's load completes, so a load that throws leaves it false and
		/// the next call tries again.
		/// </summary>
		bool isDatabaseLoaded = false;

		AccountEntryCellModel titleCellModel;
		PickerCellModel writeAccessCellModel;
		AccountEntryCellModel descriptionCellModel;

		AdhocInformationCellModel databaseCellModel;
		AdhocInformationCellModel cubeCellModel;
		AdhocInformationCellModel storedViewCellModel;
		AdhocAxisCellModel colomnCellModel;
		AdhocAxisCellModel rowCellModel;

		SwitchCellModel zeroSupressionCellModel;

		AdhocLabelCellModel createStoredViewCellModel;
		AdhocLabelCellModel updateStoredViewCellModel;

		IXamarinFormsDevice formsDevice;
		/// <summary>
		/// Chosen once per instance. It decides which sections UpdateCells adds, which titles
		/// SetContextProperties picks and which branch Save takes.
		/// </summary>
		AdhocReportType adhocReportType;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ValsaNix.ViewModels.Adhoc.Edit.EditAdHocViewModel"/> class.
		/// </summary>
		/// <param name="remoteServer">Remote server.</param>
		public EditAdHocViewModel(IRemoteServer remoteServer, IXamarinFormsDevice formsDevice = null)
		{
			// The create path picks the type from the back-end version: V1 servers get stored
			// views, any other version gets ad hoc reports.
			adhocReportType = remoteServer.BackEndVersion == VelreBex.Server.SessionHandler.BackEndVersion.V1 ? AdhocReportType.StoredView : AdhocReportType.Adhoc;

			if (adhocReportType == AdhocReportType.StoredView)
			{
				storedView = new StoredView();
			}

			this.remoteServer = remoteServer;
			editViewModel = new EditViewModel(remoteServer);
			// Runs after editViewModel exists because the cells read their first values from it
			// and subscribe to its events.
			UpdateCells();

			// The button's can-execute reads CreateButtonEnable, which
			// EnableToolbarButtonsAndCells refreshes before calling ChangeCanExecute.
			SaveCommand = new Command(async () => await Save(), () => CreateButtonEnable);
			CancelCommmand = new Command(async () =>
			{
				await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
			});

			SetContextProperties(AdhocContext.Create);

			this.formsDevice = formsDevice ?? new FormsDeviceWrapper();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ValsaNix.ViewModels.Adhoc.Edit.EditAdHocViewModel"/> class.
		/// </summary>
		/// <param name="unifiedView">Unified view.</param>
		/// <param name="remoteServer">Remote server.</param>
		public EditAdHocViewModel(UnifiedView unifiedView, IRemoteServer remoteServer, StoredView storedView = null, IXamarinFormsDevice formsDevice = null)
		{
			this.unifiedView = unifiedView;
			this.remoteServer = remoteServer;
			this.storedView = storedView;
			// In the edit path a passed stored view selects the stored-view type; with none the
			// view is edited as an ad hoc report.
			adhocReportType = storedView == null ? AdhocReportType.Adhoc : AdhocReportType.StoredView;

			editViewModel = new EditViewModel(unifiedView, this.remoteServer);
			UpdateCells();

			SaveCommand = new Command(async () => await Save(), () => CreateButtonEnable);
			CancelCommmand = new Command(async () =>
			{
				await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
			});

			// With unifiedView set here, Save hands the result to ViewChangedAction instead of
			// sending its own request, except inside a unit test run.
			SetContextProperties(AdhocContext.Edit);

			this.formsDevice = formsDevice ?? new FormsDeviceWrapper();
		}

		public ICommand SaveCommand { get; private set; }

		public ICommand CancelCommmand { get; private set; }

		public IList<ITableSectionModel> Sections { get; private set; }

		public Action<Base, IRemoteServer> OpenItem { get; set; }

		public bool CreateButtonEnable { get; private set; } = false;

		public NavigationType NavigationType { get; set; } = NavigationType.Modal;

		public Action<UnifiedView> ViewChangedAction { get; set; }

		public string DoneButtonText { get; set; }

		public string PageTitle { get; set; }

		/// <summary>
		/// Picks texts from the four combinations of report type and context. The button text
		/// depends only on the context; the page title depends on both.
		/// </summary>
		public void SetContextProperties(AdhocContext context)
		{
			switch (adhocReportType)
			{
				case AdhocReportType.Adhoc:
					switch (context)
					{
						case AdhocContext.Create:
							DoneButtonText = AppResources.EditAdHoc_BarButtonTitle_Create;
							PageTitle = AppResources.EditAdHoc_PageTitle_New;
							break;
						case AdhocContext.Edit:
							DoneButtonText = AppResources.EditAdHoc_BarButtonTitle_Save;
							PageTitle = AppResources.EditAdHoc_PageTitle_Edit;
							break;
					}
					break;
				case AdhocReportType.StoredView:
					switch (context)
					{
						case AdhocContext.Create:
							DoneButtonText = AppResources.EditAdHoc_BarButtonTitle_Create;
							PageTitle = AppResources.EditStoredView_PageTitle_New;
							break;
						case AdhocContext.Edit:
							DoneButtonText = AppResources.EditAdHoc_BarButtonTitle_Save;
							PageTitle = AppResources.EditStoredView_PageTitle_Edit;
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Cells that open a selection page receive the same editViewModel, so picks made there
		/// return through its PropertyChanged handler below.
		/// </summary>
		void UpdateCells()
		{
			titleCellModel = new AccountEntryCellModel
			{
				AutomationId = "AdhocTitle",
				Title = AppResources.EditAdHoc_Title,
				Placeholder = adhocReportType == AdhocReportType.Adhoc ? AppResources.EditAdHoc_Title_Placeholder : AppResources.EditStoredView_Title_Placeholder,
				Value = editViewModel?.Name
			};

			titleCellModel.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "Value")
				{
					editViewModel.Name = titleCellModel.Value;
				}
			};

			descriptionCellModel = new AccountEntryCellModel
			{
				Title = AppResources.EditStoredView_Description,
				Value = storedView?.Description,
				Placeholder = AppResources.EditStoredView_Description_Placeholder
			};

			descriptionCellModel.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "Value")
				{
					storedView.Description = descriptionCellModel.Value;
				}
			};

			// Index 1 (Global) is preselected when the stored view has no user, index 0 (Private)
			// when it has one; the list order must match these indices.
			writeAccessCellModel = new PickerCellModel
			{
				Elements = new List<string>
				{
					AppResources.StoredView_SectionTitle_Private,
					AppResources.StoredView_SectionTitle_Global
				},
				SelectedIndex = string.IsNullOrEmpty(storedView?.User) ? 1 : 0,
				Title = AppResources.Edit_Stored_View_WriteAccess
			};
			writeAccessCellModel.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName.Equals(ExpressionUtils.GetPropertyName<PickerCellModel>(x => x.SelectedIndex)) &&
					s is PickerCellModel model)
				{
					// The selected index is compared with the Private enum value cast to int.
					// Private stores the current username, or null if the user is not a
					// ZalvonixUser; any other choice clears User so the view is global.
					storedView.User = model.SelectedIndex == (int)WriteAccessType.Private ? ((remoteServer.User as ZalvonixUser)?.Username) : null;
				}
			};

			// Selection cells start disabled. The detail listeners registered near the end enable
			// them once their data has finished loading.
			databaseCellModel = new AdhocInformationCellModel
			{
				Title = AppResources.EditAdHoc_Database,
				Information = editViewModel?.Database,
				IsEnable = false,
				Tapped = new Command(async () =>
				{
					var databaseSelectionViewModel = new DetailAdHocViewModel(editViewModel, DetailType.Database);
					await Locator.Current.GetService<INavigationService>().NavigateTo(databaseSelectionViewModel);
				})
			};

			cubeCellModel = new AdhocInformationCellModel
			{
				Title = AppResources.EditAdHoc_Cube,
				Information = editViewModel?.Cube?.Name,
				IsEnable = false,
				Tapped = new Command(async () =>
				{
					var cubeSelctionviewModel = new DetailAdHocViewModel(editViewModel, DetailType.Cube);
					await Locator.Current.GetService<INavigationService>().NavigateTo(cubeSelctionviewModel);
				})
			};

			storedViewCellModel = new AdhocInformationCellModel
			{
				Title = AppResources.EditAdHoc_Template,
				IsEnable = false,
				Tapped = new Command(async () =>
				{
					var storedViewSelectionviewModel = new StoredViewViewModel(editViewModel);
					await Locator.Current.GetService<INavigationService>().NavigateTo(storedViewSelectionviewModel);
				})
			};

			// Information starts empty, and CanSave needs it non-empty, so no save is possible
			// until a column and a row have been chosen.
			colomnCellModel = new AdhocAxisCellModel
			{
				AutomationId = "AddColumn",
				Title = AppResources.EditAdHoc_AddColoumn,
				Information = string.Empty,
				IsEnable = false,
				Tapped = new Command(async () =>
				{
					var dimensionSetViewModel = new DimensionSetViewModel(editViewModel, AxisType.Column);
					await Locator.Current.GetService<INavigationService>().NavigateTo(dimensionSetViewModel);
				})
			};

			rowCellModel = new AdhocAxisCellModel
			{
				AutomationId = "AddRow",
				Title = AppResources.EditAdHoc_AddRow,
				Information = string.Empty,
				IsEnable = false,
				Tapped = new Command(async () =>
				{
					var dimensionSetViewModel = new DimensionSetViewModel(editViewModel, AxisType.Row);
					await Locator.Current.GetService<INavigationService>().NavigateTo(dimensionSetViewModel);
				})
			};

			zeroSupressionCellModel = new SwitchCellModel
			{
				Title = AppResources.EditAdHoc_ZeroSuppression,
				IsOn = editViewModel?.ZeroSuppression ?? false
			};

			zeroSupressionCellModel.PropertyChanged += (sender, args) =>
			{
				if (args.PropertyName == "IsOn")
				{
					editViewModel.ZeroSuppression = zeroSupressionCellModel.IsOn;
				}
			};

			createStoredViewCellModel = new AdhocLabelCellModel
			{
				Title = AppResources.EditAdHoc_Create_StoredView,
				IsEnable = false,
				Tapped = new Command(async () =>
				{
					var editStoredViewViewModel = new EditStoredViewViewModel(editViewModel);
					await Locator.Current.GetService<INavigationService>().NavigateTo(editStoredViewViewModel);
				})
			};

			updateStoredViewCellModel = new AdhocLabelCellModel
			{
				Title = AppResources.EditAdHoc_Update_StoredView,
				IsEnable = false,
				Tapped = new Command(async () =>
				{
					await editViewModel.UpdateStoredView();
				})
			};

			// An ad hoc report gets title, database/cube, template, column, row, zero suppression
			// and stored-view actions. A stored view gets the description/access section in place
			// of the actions. Both add up to seven sections.
			var sections = new List<ITableSectionModel>();

			sections.Add(new TableSectionModel
			{
				Cells = new List<ITableCellModel> { titleCellModel }
			});

			if (adhocReportType == AdhocReportType.StoredView)
			{
				sections.Add(new TableSectionModel
				{
					Cells = new List<ITableCellModel> { descriptionCellModel, writeAccessCellModel }
				});
			}

			sections.Add(new TableSectionModel
			{
				Title = string.Empty,
				Cells = new List<ITableCellModel> { databaseCellModel, cubeCellModel }
			});

			sections.Add(new TableSectionModel
			{
				Title = AppResources.EditAdHoc_SectionTitle_FromStoredViews,
				Cells = new List<ITableCellModel> { storedViewCellModel }
			});

			sections.Add(new TableSectionModel
			{
				Title = AppResources.EditAdHoc_SectionTitle_Coloumn,
				Cells = new List<ITableCellModel> { colomnCellModel }
			});

			sections.Add(new TableSectionModel
			{
				Title = AppResources.EditAdHoc_SectionTitle_Row,
				Cells = new List<ITableCellModel> { rowCellModel }
			});

			sections.Add(new TableSectionModel
			{
				Title = string.Empty,
				Cells = new List<ITableCellModel> { zeroSupressionCellModel }
			});

			if (adhocReportType == AdhocReportType.Adhoc)
			{
				sections.Add(new TableSectionModel
				{
					Title = AppResources.EditAdHoc_SectionTitle_StoredViews,
					Cells = new List<ITableCellModel> { updateStoredViewCellModel, createStoredViewCellModel }
				});
			}

			// Mirrors the edit model back into the cells. The enable state is recomputed after
			// every property change, including names not handled in the switch.
			editViewModel.PropertyChanged += ((s, e) =>
			{
				switch (e.PropertyName)
				{
					case "Name":
						titleCellModel.Value = ((EditViewModel)s).Name;
						break;
					case "Database":
						databaseCellModel.Information = ((EditViewModel)s).Database;
						break;
					case "Cube":
						cubeCellModel.Information = ((EditViewModel)s).Cube?.Name;
						break;
					case "SelectedStoredView":
						storedViewCellModel.Information = ((EditViewModel)s).SelectedStoredView;
						break;
					case "SelectedColumn":
						colomnCellModel.Information = ((EditViewModel)s).SelectedColumn;
						break;
					case "SelectedRow":
						rowCellModel.Information = ((EditViewModel)s).SelectedRow;
						break;
					case "ZeroSuppression":
						zeroSupressionCellModel.IsOn = ((EditViewModel)s).ZeroSuppression;
						break;
					case "IsEnableUpdateStoredView":
						updateStoredViewCellModel.IsEnable = ((EditViewModel)s).IsEnableUpdateStoredView;
						break;
				}

				EnableToolbarButtonsAndCells();
			});

			// Each listener is keyed by the hash of its own string, and the cell is enabled only
			// while the detail's latest state is Finished; any other state disables it again.
			editViewModel.Add("databaseCellModel".GetHashCode(), Detail.Identifier.Database, (old, latest) =>
			{
				if (latest.State == State.Finished)
				{
					databaseCellModel.IsEnable = true;
				} else
				{
					databaseCellModel.IsEnable = false;
				}
			});
			editViewModel.Add("cubeCellModel".GetHashCode(), Detail.Identifier.Cube, (old, latest) =>
			{
				if (latest.State == State.Finished)
				{
					cubeCellModel.IsEnable = true;
				}
				else
				{
					cubeCellModel.IsEnable = false;
				}
			});
			editViewModel.Add("storedViewCellModel".GetHashCode(), Detail.Identifier.StoredViews, (old, latest) =>
			{
				if (latest.State == State.Finished)
				{
					storedViewCellModel.IsEnable = true;
				} else
				{
					storedViewCellModel.IsEnable = false;
				}
			});
			// Column and row share one listener because both need the loaded dimensions.
			editViewModel.Add("colomn_rowCellModel".GetHashCode(), Detail.Identifier.Dimensions, (old, latest) =>
			{
				if (latest.State == State.Finished)
				{
					colomnCellModel.IsEnable = true;
					rowCellModel.IsEnable = true;
				} else
				{
					colomnCellModel.IsEnable = false;
					rowCellModel.IsEnable = false;
				}
			});

			// Sections is assigned only once all sections and listeners are in place.
			Sections = sections;
		}

		/// <summary>
		/// The save button needs a title as well as CanSave, while creating a stored view needs
		/// only CanSave. With an empty title and everything else chosen, save is disabled but the
		/// create cell is enabled.
		/// </summary>
		void EnableToolbarButtonsAndCells()
		{
			if (!string.IsNullOrEmpty(titleCellModel.Value) && CanSave())
			{
				CreateButtonEnable = true;
			}
			else
			{
				CreateButtonEnable = false;
			}

			createStoredViewCellModel.IsEnable = CanSave();

			// ChangeCanExecute makes bound buttons query CreateButtonEnable again; it runs on the
			// main thread because it updates the UI.
			formsDevice.BeginInvokeOnMainThread(() =>
			{
				(SaveCommand as Command).ChangeCanExecute();
			});
		}

		/// <summary>
		/// True only when the View detail exists with a non-null value and the database, cube,
		/// column and row cells all show non-empty text.
		/// </summary>
		bool CanSave()
		{
			if (editViewModel.Details.ContainsKey(Detail.Identifier.View) && editViewModel.Details[Detail.Identifier.View].Value != null &&
				!string.IsNullOrEmpty(databaseCellModel.Information) && !string.IsNullOrEmpty(cubeCellModel.Information) && 
				!string.IsNullOrEmpty(colomnCellModel.Information) && !string.IsNullOrEmpty(rowCellModel.Information))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		async Task Save()
		{
			// Save is reached through SaveCommand, whose can-execute requires CanSave, which
			// checks that the View detail this indexer reads is present.
			switch (adhocReportType)
			{
				case AdhocReportType.Adhoc:
					// The page is closed before the server request runs. A failed save is
					// logged and its message is shown in an alert.
					var view = editViewModel.Details[Detail.Identifier.View].Value as UnifiedView;
					if (view != null)
					{
						// ExpandMode is set to Auto before the view is handed over or sent.
						view.ExpandMode = ExpandMode.Auto;
						await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
						if (unifiedView != null && !ModeDetector.InUnitTestRunner())
						{
							ViewChangedAction?.Invoke(view);
						}
						else
						{
							// A null rights content counts as having no write right, so the user
							// gets the rights alert.
							if (remoteServer.UserRightsResource.ContentState.Content?.Write ?? false)
							{
								SaveItemRequest request = new SaveItemRequest
								{
									ParentGroupId = remoteServer.User.RootId,
									ItemType = ItemType.AdhocReport,
									Name = titleCellModel.Value,
									UnifiedView = view
								};
								try
								{
									// The save response only supplies the new ItemId; a second
									// request fetches the full item, which is then cast to
									// AdhocReport for OpenItem.
									var item = await remoteServer.FetchRequest<SavedItem>(request);
									var itemRequest = new RetrieveItem
									{
										ItemId = item.ItemId,
										RootId = this.remoteServer.User.RootId
									};

									var result = await remoteServer.FetchRequest<Base>(itemRequest);
									var itemResource = remoteServer?.ItemResource;
									if (itemResource != null)
									{
										// Only servers that implement ICacheServer are passed to
										// Reload, so the cached item lists come to include the new
										// item.
										await itemResource.Reload(
											true,
											itemResource.Servers.Where(s => s is ICacheServer).ToArray());
									}

									OpenItem?.Invoke((AdhocReport)result, remoteServer);

									Console.Write(string.Empty);
								}
								catch (Exception e)
								{
									// Errors from either request, the cast or the reload end up
									// here and are logged at info level.
									this.Log().Info(e.Message);
									await Locator.Current.GetService<IUserDialogs>().AlertAsync(e.Message, PageTitle);
								}
							}
							else
							{
								await Locator.Current.GetService<IUserDialogs>().AlertAsync(text: AppResources.Adhoc_Creation_Alert_UserRights_Text, title: AppResources.Adhoc_Creation_AlertTitle_UserRights);
							}
						}
					}
					break;
				case AdhocReportType.StoredView:
					UnifiedView storedViewView = editViewModel.Details[Detail.Identifier.View].Value as UnifiedView;
					if (storedViewView != null)
					{
						storedViewView.ExpandMode = ExpandMode.Auto;
						await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);

						if (unifiedView != null && !ModeDetector.InUnitTestRunner())
						{
							// Editing keeps the identity of the original view by copying its Guid.
							// The stored view record takes that id and the view's name before the
							// view is handed back.
							storedViewView.Guid = unifiedView.Guid;
							storedView.ItemId = storedViewView.Guid;
							storedView.Name = storedViewView.Name;

							ViewChangedAction?.Invoke(storedViewView);
						}
						else
						{
							if (remoteServer.UserRightsResource.ContentState.Content?.Write ?? false)
							{
								// A new stored view gets a fresh Guid, which also serves as the id
								// for retrieving it after the save.
								storedViewView.Guid = ViewCommon.GenerateGuid();
								storedView.ItemId = storedViewView.Guid;

								SaveStoredViewRequest saveViewRequest = new SaveStoredViewRequest()
								{
									User = storedView.User,
									Description = storedView.Description,
									Database = storedViewView.Database,
									Cube = storedViewView.Cube,
									Name = storedViewView.Name,
									View = Base64Converter.Base64Encode(storedViewView.ToXml(false)),
									RootId = this.editViewModel.RemoteServer.User.RootId
								};

								try
								{
									var item = await remoteServer.FetchRequest<SaveStoredViewResponse>(saveViewRequest);
									var storedViewRequest = new RetrieveStoredView
									{
										RootId = remoteServer.User.RootId,
										StoredViewId = storedView.ItemId
									};

									var result = await remoteServer.FetchRequest<Base>(storedViewRequest);
									var itemResource = remoteServer?.ItemResource;
									if (itemResource != null)
									{
										await itemResource.Reload(
											true,
											itemResource.Servers.Where(s => s is ICacheServer).ToArray());
									}
									OpenItem?.Invoke(result, remoteServer);

									Console.Write(string.Empty);
								}
								catch(Exception e)
								{
									this.Log().Info(e.Message);
									await Locator.Current.GetService<IUserDialogs>().AlertAsync(e.Message, PageTitle);
								}
							}
							else
							{
								await Locator.Current.GetService<IUserDialogs>().AlertAsync(text: AppResources.Adhoc_Creation_Alert_UserRights_Text, title: AppResources.Adhoc_Creation_AlertTitle_UserRights);
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Loads the database list at most once per instance when it succeeds. Calls that overlap
		/// before the first load completes each start their own load. ConfigureAwait(false) lets
		/// the flag be set off the calling context.
		/// </summary>
		public async Task LoadDatabase()
		{
			if (!isDatabaseLoaded)
			{
				await editViewModel.LoadDatabases().ConfigureAwait(false);
				isDatabaseLoaded = true;
			}
		}
	}
}
