/*
 * Resolves a raw format string to the first IFormat that claims it. A fresh NumberFormat is tried
 * first, then the list built once in the constructor (millions, thousands, then the currency
 * formats), and NullFormat when nothing matches. The list order settles ties when a raw string
 * contains several keywords.
 */
using System.Collections.Generic;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class FormatFinder : IFormatFinder
    {
        private readonly IList<IFormat> formatList;

        public FormatFinder()
        {
            formatList = GetFormatList();
        }

        public IFormat GetFormat(string rawFormat)
        {
            // A new NumberFormat per call, because CanHandle stores the raw string in the instance
            // and GetFormattedString reads it later.
            var numberFormat = new NumberFormat();
            // A null rawFormat makes Regex.Match throw here, before the list is tried.
            if (numberFormat.CanHandle(rawFormat))
            {
                return numberFormat;
            }

            foreach (var format in formatList)
            {
                if (format.CanHandle(rawFormat))
                {
                    return format;
                }
            }

            // Fallback: no valid format found, return standard null format
            return new NullFormat();
        }

        private IList<IFormat> GetFormatList()
        {
            return new List<IFormat>
            {
                new MillionsFormat(),
                new ThousandsFormat(),
#region CURRENCYFORMATS
                new GermanAccountingFormat(),
                new AmericanAccountingFormat(),
                new SwissAccountingFormat(),
                new FrenchAccountingFormat(),
                new BritishAccountingFormat(),
                new ChineseAccountingFormat(),
                new DanishAccountingFormat(),
                new CzechsAccountingFormat(),
                new DutchAccountingFormat(),
                new ItalianAccountingFormat(),
                new SpanishAccountingFormat(),
                new BrazilianAccountingFormat(),
                new EstonianAccountingFormat(),
                new FinishAccountingFormat(),
                new HebrewAccountingFormat(),
                new HungarianAccountingFormat(),
                new JapaneseAccountingFormat(),
                new KoreanAccountingFormat(),
                new PersianAccountingFormat(),
                new RussianAccountingFormat(),
                new TaiwaneseAccountingFormat(),
                new TurkishAccountingFormat()
            #endregion
            };
        }
    }
}
