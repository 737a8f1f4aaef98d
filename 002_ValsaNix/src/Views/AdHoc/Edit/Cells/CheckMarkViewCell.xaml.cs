using ValsaNix.ViewModels.Adhoc.Edit;

namespace ValsaNix.Views.AdHoc.Edit.Cells
{
    public partial class CheckMarkViewCell : ValsaNix.Views.Account.CustomViewCell
    {
        public CheckMarkViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the model's Tapped command with the model itself, which tells the command which
        /// entry was chosen.
        /// </summary>
        public void OnCellTapped(object sender, System.EventArgs args)
        {
            (BindingContext as CheckMarkCellModel)?.Tapped?.Execute(BindingContext);
        }
    }
}
