/*
 * A Xamarin.Forms Shell with three tabs (reports, ad hoc reports, documents) that turns a bound
 * list of toolbar items into shell menu entries. Set ViewModel before calling Initialize, which
 * reads it throughout. Initialize binds the menu list, gives each tab page its items view model
 * and initializes that page, then installs the view model's offline-mode command, which switches
 * to the documents tab.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Resx;
using ValsaNix.Navigation;
using ValsaNix.ViewModels;
using ValsaNix.ViewModels.Items;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Shell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DroidAppShell : global::Xamarin.Forms.Shell, INavigationView<AppShellViewModel>
    {
        /// <summary>
        /// On every change, menu entries added for the previous list are removed first, so
        /// replacing the list does not duplicate entries.
        /// </summary>
        public static readonly BindableProperty MenuItemsProperty =
            BindableProperty.Create(nameof(MenuItems), typeof(IEnumerable<ToolbarItem>),
                typeof(DroidAppShell),
                defaultValue: default(IEnumerable<ToolbarItem>),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (!(bindable is DroidAppShell control)) return;

                    // ToList takes a snapshot so that removing items does not change the
                    // collection while it is being enumerated.
                    foreach (var item in control.Items.ToList())
                    {
                        if (item.GetType().Name == "MenuShellItem")
                        {
                            control.Items.Remove(item);
                        }
                    }

                    // Each toolbar item becomes a MenuItem that shares its text, icon and command,
                    // so invoking the menu entry runs the same command.
                    foreach (var newMenu in (IEnumerable<ToolbarItem>)newValue)
                    {
                        control.Items.Add(new MenuItem
                        {
                            Text = newMenu.Text,
                            IconImageSource = newMenu.IconImageSource,
                            Command = newMenu.Command
                        });
                    }
                });

        
        public DroidAppShell()
        {
            InitializeComponent();
            
            // Titles come from localized resources and are set after InitializeComponent, once the
            // named tab elements exist.
            reportTab.Title = AppResources.TabItemReports;
            adhocTab.Title = AppResources.TabItemAdHocReports;
            documentTab.Title = AppResources.TabItemDocuments;
        }

        #region Properties

        AppShellViewModel viewModel;
        public AppShellViewModel ViewModel
        {
            get => viewModel;
            set
            {
                // Assigning the same instance again raises no PropertyChanged.
                if (Equals(viewModel, value)) return;
                viewModel = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<ToolbarItem> MenuItems
        {
            get => (IEnumerable<ToolbarItem>)GetValue(MenuItemsProperty);
            set => SetValue(MenuItemsProperty, value);
        }
        #endregion
        
        public Task Initialize()
        {
            // The binding path is resolved against the shell's BindingContext, which must expose
            // MenuItems.
            this.SetBinding(MenuItemsProperty, nameof(ViewModel.MenuItems));
            
            // The cast yields null if the view model is not an ItemsViewModel; the page gets the
            // same object as both BindingContext and ViewModel before Initialize.
            reportPage.BindingContext = reportPage.ViewModel = ViewModel.ReportItemsViewModel as ItemsViewModel;
            reportPage.Initialize();
            
            adhocPage.BindingContext = adhocPage.ViewModel = ViewModel.AdhocItemsViewModel as ItemsViewModel;
            adhocPage.Initialize();
            
            documentPage.BindingContext = documentPage.ViewModel = ViewModel.DocumentsItemsViewModel as ItemsViewModel;
            documentPage.Initialize();

            ViewModel.EnterOfflineMode = new Command(() =>{
                // Changing CurrentItem touches the UI, so the switch is queued on the main thread
                // in case the command runs on another thread.
                MainThread.BeginInvokeOnMainThread(() => {
                    CurrentItem = documentTab;
                });
            });
            
            // All setup runs synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
