using ValsaNix.ViewModels.Adhoc.Edit.Cells;

namespace ValsaNix.Views.AdHoc.Edit.Cells
{
    public partial class AdHocAxisViewCell : ValsaNix.Views.Account.CustomViewCell
    {
        public AdHocAxisViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the model's Tapped command while the cell is enabled.
        /// </summary>
        public void OnCellTapped(object sender, System.EventArgs args)
        {
            if (BindingContext is AdhocAxisCellModel model && model.IsEnable)
            {
                model.Tapped?.Execute(model);
            }
        }
    }
}
