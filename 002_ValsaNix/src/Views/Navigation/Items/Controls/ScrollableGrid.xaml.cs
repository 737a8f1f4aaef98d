/*
 * A pull-to-refresh container that passes its own bindable properties on to the grid and
 * empty-state label created by its XAML. The constructor binds those children with this control as
 * their source, so setting ItemsSource, SelectedItem, EmptyMessage or BackgroundColor on the
 * control updates them. SelectedItem is two-way, so a selection made in the grid flows back out.
 * The property setters skip values equal to the current one before storing them and raising change
 * notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ValsaNix.Models.Items;
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    public partial class ScrollableGrid : RefreshView
    {
        public ScrollableGrid()
        {
            // This must run before the bindings below, because it creates GridView and EmptyLabel.
            InitializeComponent();
            GridView.SetBinding(BackgroundColorProperty, new Binding(nameof(BackgroundColor), BindingMode.OneWay, null, null, null, this));
            SetBinding(BackgroundColorProperty, new Binding(nameof(BackgroundColor), BindingMode.OneWay, null, null, null, this));
            GridView.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(ItemsSource), BindingMode.OneWay, null, null, null, this));
            // This binding is two-way, so a selection in the grid writes back to SelectedItem and
            // then to anything bound to it.
            GridView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding(nameof(SelectedItem), BindingMode.TwoWay, null, null, null, this));

            EmptyLabel.SetBinding(Label.TextProperty, new Binding(nameof(EmptyMessage), BindingMode.OneWay, null, null, null, this));
        }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<IItemWrapper>), typeof(ScrollableGrid), default(IEnumerable), BindingMode.OneWay);
        public IEnumerable<IItemWrapper> ItemsSource
        {
            get { return (IEnumerable<IItemWrapper>)GetValue(ItemsSourceProperty); }
            set
            {
                // The equality check stops a redundant store and a repeated change notification
                // when the same value is assigned again; bindings write through SetValue and skip
                // this setter.
                if (object.Equals(ItemsSource, value)) return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(IItemWrapper), typeof(ScrollableGrid), null, BindingMode.TwoWay);
        public IItemWrapper SelectedItem
        {
            get { return (IItemWrapper)GetValue(SelectedItemProperty); }
            set
            {
                if (object.Equals(SelectedItem, value)) return;
                SetValue(SelectedItemProperty, value);
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public static readonly BindableProperty EmptyMessageProperty = BindableProperty.Create(nameof(EmptyMessage), typeof(string), typeof(ScrollableGrid), string.Empty, BindingMode.OneWay);
        public string EmptyMessage
        {
            get { return (string)GetValue(EmptyMessageProperty); }
            set
            {
                // Strings compare by value, so assigning the same text again is ignored.
                if (EmptyMessage == value) return;
                SetValue(EmptyMessageProperty, value);
                OnPropertyChanged(nameof(EmptyMessage));
            }
        }
    }
}
