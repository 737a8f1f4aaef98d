/*
 * Settings switch cell whose constructor just loads its XAML-defined layout.
 */
namespace ValsaNix.Views.Settings.Cells {
    public partial class SwitchCell : ValsaNix.Views.Account.CustomViewCell {
        public SwitchCell() {
            InitializeComponent();
        }
    }
}
