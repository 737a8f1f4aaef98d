using System.Windows.Input;
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    /// <summary>
    /// Runs the attached command with its parameter when the view it is added to is pressed long; the platform's
    /// effect "ValsaNix.LongPressedEffect" recognises the press.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

        public LongPressedEffect() : base("ValsaNix.LongPressedEffect")
        {
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }

        public static void SetCommandParameter(BindableObject view, object value)
        {
            view.SetValue(CommandParameterProperty, value);
        }
    }
}
