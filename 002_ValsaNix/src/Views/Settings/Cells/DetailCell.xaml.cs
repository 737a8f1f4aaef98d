namespace ValsaNix.Views.Settings.Cells {
    public partial class DetailCell : ValsaNix.Views.Account.CustomViewCell {
        public DetailCell() {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must be a DetailCellModel; its Tapped runs with this cell.
        /// </summary>
        public void OnCellTapped(object sender, System.EventArgs args) {
            (BindingContext as ValsaNix.ViewModels.Settings.Cells.DetailCellModel)?.Tapped?.Execute(this);
        }
    }
}
