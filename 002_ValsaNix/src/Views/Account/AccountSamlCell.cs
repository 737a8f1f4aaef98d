/*
 * Builds a row that has no tap highlight. A bound title sits on the left and a switch on the
 * right, and the switch's IsToggled is two-way bound to IsSaml, so flipping it writes back to the
 * model. Colours come from dynamic resources, so they follow a theme change.
 */
using Xamarin.Forms;

namespace ValsaNix.Views.Account
{
    /// <summary>
    /// Cell switching an account between user name and password and the corporate login
    /// (AccountSamlCellModel).
    /// </summary>
    public class AccountSamlCell : CustomViewCell
    {
        public AccountSamlCell()
        {
            // Only the switch reacts to input, so the row itself shows no highlight.
            AllowHighlight = false;

            var title = new Label { FontSize = 17, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, "Title");
            title.SetDynamicResource(Label.TextColorProperty, "BackgroundLegibilTextColor");

            var corporateLogin = new Switch { AutomationId = "CorporateLogin", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            corporateLogin.SetBinding(Switch.IsToggledProperty, "IsSaml", BindingMode.TwoWay);
            corporateLogin.SetDynamicResource(Switch.OnColorProperty, "PrimaryColor");

            var layout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 10), Children = { title, corporateLogin } };
            layout.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundHighlightedColor");
            View = layout;
        }
    }
}
