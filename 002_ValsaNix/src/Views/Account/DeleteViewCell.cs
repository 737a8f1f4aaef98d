using ValsaNix.ViewModels.Account;
using Xamarin.Forms;

namespace ValsaNix.Views.Account
{
    /// <summary>
    /// Cell showing the delete button of an account (AccountDeleteCellModel); a tap runs the
    /// model's Tapped command.
    /// </summary>
    public class DeleteViewCell : CustomViewCell
    {
        public DeleteViewCell()
        {
            var title = new Label { FontAttributes = FontAttributes.Bold, TextColor = Color.Red, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, "Title");

            var layout = new StackLayout { Padding = new Thickness(15, 10), Children = { title } };
            layout.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundHighlightedColor");
            View = layout;

            Tapped += (sender, args) => (BindingContext as ITappableTableCellModel)?.Tapped?.Execute(this);
        }
    }
}
