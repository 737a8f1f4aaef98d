/*
 * Supplies the format variant of the shared extraction: its decorator factory is resolved from the
 * Splat locator under "Format", header lookups use the Format key, and each axis position gets an
 * ordered list of format names to try.
 */
using System.Collections.Generic;
using Splat;
using VelreBex.UnifiedView.Model;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class FormatExtractor : StyleFormatExtractor, IEnableLogger
    {
        private readonly IDecoratorFactory decoratorFactory;

        public FormatExtractor()
        => decoratorFactory = Locator.Current.GetService<IDecoratorFactory>("Format");

        protected override IDecoratorFactory DecoratorFactory => decoratorFactory;

        protected override string HeaderStyleFormatConstant => StyleFormatConstants.Format;

        /// <summary>
        /// Specific names come before the generic one, e.g. index 0 gives [FormatFirst, Format];
        /// with length 1, index 0 gets only FormatFirst and never FormatLast.
        /// </summary>
        public override IList<string> GetTheStyleFormatNameList(int index, int length)
        {
            IList<string> decoratorTypesList = new List<string>();
            if (index == 0)
            {
                decoratorTypesList.Add(StyleFormatConstants.FormatFirst);
            }
            else if (index == length - 1)
            {
                decoratorTypesList.Add(StyleFormatConstants.FormatLast);
            }
            decoratorTypesList.Add(StyleFormatConstants.Format);
            return decoratorTypesList;
        }

    }
}
