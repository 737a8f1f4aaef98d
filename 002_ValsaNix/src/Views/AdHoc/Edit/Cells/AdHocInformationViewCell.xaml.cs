using ValsaNix.ViewModels.Adhoc.Edit.Cells;

namespace ValsaNix.Views.AdHoc.Edit.Cells
{
    public partial class AdHocInformationViewCell : ValsaNix.Views.Account.CustomViewCell
    {
        public AdHocInformationViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the model's Tapped command while the cell is enabled.
        /// </summary>
        public void OnCellTapped(object sender, System.EventArgs args)
        {
            if (BindingContext is AdhocInformationCellModel model && model.IsEnable)
            {
                model.Tapped?.Execute(model);
            }
        }
    }
}
