/*
 * Code-behind for a view cell whose layout is defined in compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecuritySettings : CustomViewCell
    {
        public SecuritySettings()
        {
            // Builds the elements declared in the paired XAML.
            InitializeComponent();
        }
    }
}
