/*
 * Supplies the style variant of the shared extraction, resolving its decorator factory under
 * "Style" and ordering candidate style names for each axis position.
 */
using System.Collections.Generic;
using Splat;
using VelreBex.UnifiedView.Model;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class StyleExtractor : StyleFormatExtractor, IEnableLogger
    {
        private readonly IDecoratorFactory decoratorFactory;

        public StyleExtractor()
        => decoratorFactory = Locator.Current.GetService<IDecoratorFactory>("Style");

        protected override IDecoratorFactory DecoratorFactory => decoratorFactory;

        protected override string HeaderStyleFormatConstant => StyleFormatConstants.Style;

        public override IList<string> GetTheStyleFormatNameList(int index, int length)
        {
            IList<string> decoratorTypesList = new List<string>();
            // Only one of first or last is added, so a single-element axis gets StyleFirst.
            if (index == 0)
            {
                decoratorTypesList.Add(StyleFormatConstants.StyleFirst);
            }
            else if (index == length - 1)
            {
                decoratorTypesList.Add(StyleFormatConstants.StyleLast);
            }
            // Parity counts from one, so index 0 is odd: for length 3, index 0 gives [StyleFirst,
            // StyleOdd, Style], index 1 gives [StyleEven, Style], and index 2 gives [StyleLast,
            // StyleOdd, Style].
            if ((index + 1) % 2 == 0)
            {
                decoratorTypesList.Add(StyleFormatConstants.StyleEven);
            }
            else
            {
                decoratorTypesList.Add(StyleFormatConstants.StyleOdd);
            }
            decoratorTypesList.Add(StyleFormatConstants.Style);
            return decoratorTypesList;
        }
    }
}
