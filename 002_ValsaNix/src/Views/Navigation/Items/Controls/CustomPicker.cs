/*
 * A Picker subclass that adds no members or behavior.
 */
using Xamarin.Forms;
namespace ValsaNix.Views.Navigation.Items.Controls
{
    public class CustomPicker : Picker
    {
        public CustomPicker()
        {
        }
    }
}
