namespace ValsaNix.Views.Settings.Cells {
    public partial class InformationCell : ValsaNix.Views.Account.CustomViewCell {
        public InformationCell() {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must be an InformationCellModel; a null Tapped is skipped, otherwise it
        /// runs with this cell.
        /// </summary>
        public void OnCellTapped(object sender, System.EventArgs args) {
            (BindingContext as ValsaNix.ViewModels.Settings.Cells.InformationCellModel)?.Tapped?.Execute(this);
        }
    }
}
