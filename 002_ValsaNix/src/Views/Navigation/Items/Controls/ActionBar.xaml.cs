/*
 * A toolbar row holding a filter picker with a drop-down arrow, a button that toggles a view
 * option, and an add button, each driven by a bindable property. The overridden OnPropertyChanged
 * routes each changed property name to the matching child control, so values set by bindings reach
 * the controls even though bindings skip the CLR setters. Picker selections flow back through
 * SelectedFilter, which two-way binding passes to the bound source.
 */
using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionBar : StackLayout
    {
        #region Variables

        /// <summary>
        /// The default is an empty list, so the picker starts with no items.
        /// </summary>
        public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create(nameof(ItemSource), typeof(IList), typeof(ActionBar), new System.Collections.Generic.List<string>(), BindingMode.OneWay);
        public static readonly BindableProperty SelectedFilterProperty = BindableProperty.Create(nameof(SelectedFilter), typeof(int), typeof(ActionBar), default(int), BindingMode.TwoWay);
        public static readonly BindableProperty ViewOptionProperty = BindableProperty.Create(nameof(ViewOption), typeof(int), typeof(ActionBar), default(int), BindingMode.TwoWay);
        public static readonly BindableProperty AddCommandProperty = BindableProperty.Create(nameof(AddCommand), typeof(ICommand), typeof(ActionBar), default(ICommand), BindingMode.OneWay);

        #endregion

        #region Properties

        public IList ItemSource
        {
            get => (IList)GetValue(ItemSourceProperty);
            set
            {
                if (Equals(ItemSource, value))
                    return;
                SetValue(ItemSourceProperty, value);
                OnPropertyChanged(nameof(ItemSource));
            }
        }

        public int SelectedFilter
        {
            get => (int)GetValue(SelectedFilterProperty);
            set
            {
                if (SelectedFilter == value)
                    return;
                SetValue(SelectedFilterProperty, value);
                OnPropertyChanged(nameof(SelectedFilter));
            }
        }

        public int ViewOption
        {
            get => (int)GetValue(ViewOptionProperty);
            set
            {
                if (ViewOption == value)
                    return;
                SetValue(ViewOptionProperty, value);
                OnPropertyChanged(nameof(ViewOption));
            }
        }

        public ICommand AddCommand
        {
            get => (ICommand)GetValue(AddCommandProperty);
            set
            {
                if (Equals(AddCommand, value))
                    return;
                SetValue(AddCommandProperty, value);
                OnPropertyChanged(nameof(AddCommand));
            }
        }

        /// <summary>
        /// Not bindable; it reads and sets the picker's visibility directly, and it shows or hides
        /// the arrow together with the picker.
        /// </summary>
        public bool IsFilterPickerVisible
        {
            get => CustomPicker.IsVisible;
            set
            {
                if (IsFilterPickerVisible == value)
                    return;
                CustomPicker.IsVisible = value;
                ArrowDown.IsVisible = value;
                OnPropertyChanged(nameof(IsFilterPickerVisible));
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Flips between 0 and 1; any other value, such as 2, becomes 0.
        /// </summary>
        protected void ViewOption_Clicked(object sender, EventArgs e) => ViewOption = ViewOption == 0 ? 1 : 0;

        protected void ArrowDown_Clicked(object sender, EventArgs e)
        {
            // Focusing the picker is how the arrow opens its item list.
            CustomPicker.Focus();
            if (Device.RuntimePlatform == "Android")
            {
                CustomPicker.Unfocus();
            }            
        }
        #endregion

        #region Constructors

        public ActionBar() => InitializeComponent();
        #endregion        

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Replacing the list resets the selection to the first item.
            if (propertyName == ItemSourceProperty.PropertyName)
            {
                CustomPicker.ItemsSource = ItemSource;
                CustomPicker.SelectedIndex = 0;
                // A null or empty list hides both the picker and its arrow.
                IsFilterPickerVisible = ItemSource != null && ItemSource.Count > 0;
            }
            else if (propertyName == SelectedFilterProperty.PropertyName)
            {
                // The equality check in the SelectedFilter setter stops this update from echoing
                // back through Handle_SelectedIndexChanged.
                CustomPicker.SelectedIndex = SelectedFilter;
            }
            else if (propertyName == AddCommandProperty.PropertyName)
            {
                // Opacity 0 hides the button but keeps its layout space. A null command also
                // leaves the button with no command to run.
                AddButton.Opacity = AddCommand != null ? 1 : 0;
                AddButton.Command = AddCommand;
            }
            else if (propertyName == ViewOptionProperty.PropertyName)
            {
                // Value 0 shows the "GridView" image and any other value shows "ListView".
                ViewOptionButton.Source = ViewOption == 0 ? "GridView" : "ListView";
            }
        }

        /// <summary>
        /// A user's choice in the picker becomes the new SelectedFilter, which then reaches the
        /// bound source through the two-way binding.
        /// </summary>
        protected void Handle_SelectedIndexChanged(object sender, EventArgs e) => SelectedFilter = ((Picker)sender).SelectedIndex;
    }
}
