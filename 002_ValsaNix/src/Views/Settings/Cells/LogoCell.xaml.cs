namespace ValsaNix.Views.Settings.Cells {
    public partial class LogoCell : ValsaNix.Views.Account.CustomViewCell {
        public LogoCell() {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must be a LogoCellModel; its Tapped runs with this cell.
        /// </summary>
        public void OnCellTapped(object sender, System.EventArgs args) {
            (BindingContext as ValsaNix.ViewModels.Settings.Cells.LogoCellModel)?.Tapped?.Execute(this);
        }
    }
}
