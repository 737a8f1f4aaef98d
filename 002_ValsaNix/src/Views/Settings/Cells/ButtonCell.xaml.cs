/*
 * Settings cell whose tap runs the Tapped command of its bound ButtonCellModel.
 */
namespace ValsaNix.Views.Settings.Cells {
    public partial class ButtonCell : ValsaNix.Views.Account.CustomViewCell {
        public ButtonCell() {
            InitializeComponent();
        }

        /// <summary>
        /// Passes this cell as the command parameter; nothing runs when Tapped is null.
        /// </summary>
        public void OnCellTapped(object sender, System.EventArgs args) {
            (BindingContext as ValsaNix.ViewModels.Settings.Cells.ButtonCellModel).Tapped?.Execute(this);
        }
    }
}
