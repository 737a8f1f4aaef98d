/*
 * Shows the view model's items as either a grid or a list in one page, switching between them by
 * opacity whenever the view model reports a new view state. Initialize must run after ViewModel is
 * assigned, because it dereferences ViewModel to subscribe to ViewStateChanged and to read the
 * starting state. MenuItems is bound to the binding context's MenuItems, and each change to it
 * rebuilds the page's toolbar.
 */
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ItemsViewState = ValsaNix.ViewModels.AppShellViewModel.ItemsViewState;

namespace ValsaNix.Views.Navigation.Items
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPage : ContentPage, INavigationView<ItemsViewModel>
    {
        ItemsViewModel viewModel;

        public ItemsPage()
        {
            InitializeComponent();
        }

        public ItemsViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // An equal value, or null replacing null, returns early without raising a change
                // notification.
                if (object.Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged("ViewModel");
            }
        }

        public IEnumerable<ToolbarItem> MenuItems
        {
            get { return (IEnumerable<ToolbarItem>)GetValue(MenuItemsProperty); }

            set
            {
                if (object.Equals(MenuItems, value))
                    return;

                SetValue(MenuItemsProperty, value);
                OnPropertyChanged("MenuItems");
            }
        }

        public readonly static BindableProperty MenuItemsProperty = BindableProperty.Create("MenuItems", typeof(IEnumerable<ToolbarItem>), typeof(ItemsPage), null, BindingMode.OneWay);

        public Task Initialize()
        {
            ViewModel.ViewStateChanged += FadeItemsView;

            // The binding path resolves against the page's BindingContext, so the toolbar follows
            // its MenuItems property.
            this.SetBinding(MenuItemsProperty, "MenuItems");

            // Only the List state sets opacities here, and any other state keeps the controls'
            // starting opacities.
            var showList = ViewModel.ViewState == ItemsViewState.List;
            if (showList)
            {
                grid.Opacity = 0;
                list.Opacity = 1;
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                list.IsEnabled = showList;
            }

            return Task.CompletedTask;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This binding is set again on every appearance, pointing the grid at the binding
            // context's Items.
            grid.SetBinding(Controls.ScrollableGrid.ItemsSourceProperty, "Items");

            ViewModel?.ClearCachedSelectedItem();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // ChildDisappeared runs only when this page is the top of the navigation stack.
            if (Navigation.NavigationStack.LastOrDefault() == this)
            {
                ViewModel.ChildDisappeared?.Execute(this);
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == MenuItemsProperty.PropertyName)
            {
                // The toolbar is cleared before re-adding so that it mirrors the new collection.
                ToolbarItems.Clear();
                foreach (var item in MenuItems)
                {
                    ToolbarItems.Add(item);
                }
            }
        }


        private void FadeItemsView(object sender, ItemsViewState state)
        {
            var showGrid = state == ItemsViewState.Grid;
            // With a duration of 0 the fade switches immediately, leaving exactly one of the two
            // views fully opaque.
            grid.FadeTo(showGrid ? 1 : 0, 0);
            list.FadeTo(showGrid ? 0 : 1, 0);

            // On Android the list is enabled only while it is the view being shown.
            if (Device.RuntimePlatform == Device.Android)
            {
                list.IsEnabled = !showGrid;
            }
        }
    }
}
