/*
 * Builds a cell with no tap highlight holding one small grey label bound to Text. The label is
 * inset 15 at the sides and 8 above and below.
 */
using Xamarin.Forms;

namespace ValsaNix.Views.Account
{
    /// <summary>
    /// Cell showing the text of an AccountLabelCellModel.
    /// </summary>
    public class LabelViewCell : CustomViewCell
    {
        public LabelViewCell()
        {
            AllowHighlight = false;

            var label = new Label { FontSize = 13, Margin = new Thickness(15, 8) };
            label.SetBinding(Label.TextProperty, "Text");
            label.SetDynamicResource(Label.TextColorProperty, "BackgroundColorLegibilGreyTextColor");
            View = label;
        }
    }
}
