namespace ValsaNix.Views.Settings.Cells {
    public partial class PickerCell : ValsaNix.Views.Account.CustomViewCell {
        /// <summary>
        /// Loads the XAML row; picking an element writes its index back to SelectedIndex.
        /// </summary>
        public PickerCell() {
            InitializeComponent();
        }
    }
}
