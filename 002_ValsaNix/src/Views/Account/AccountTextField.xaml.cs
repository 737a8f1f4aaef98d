/*
 * Code-behind for a CustomViewCell whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountTextField : CustomViewCell
    {
		public AccountTextField()
		{
			// Builds the XAML-declared content, so named elements exist only after this call.
			InitializeComponent();
		}
    }
}
