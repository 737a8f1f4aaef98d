/*
 * One CurrencyFormat per culture. Each CanHandle does a case-sensitive substring test for its
 * keyword, and each GetFormattedString uses its culture's currency pattern. Most keywords are the
 * culture name itself. FormatFinder tries these after NumberFormat, MillionsFormat and
 * ThousandsFormat, in its own list order, so when a raw string contains several keywords the
 * earlier entry wins.
 */
namespace ValsaNix.ViewModels.Adhoc.Style
{
    /// <summary>
    /// Matched by a literal accounting pattern rather than a culture name: any raw format
    /// containing "$* #,##0.00" is formatted as en-US currency. It is second in FormatFinder's
    /// list, after German.
    /// </summary>
    public class AmericanAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "$* #,##0.00");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "en-US");
        }
    }

    /// <summary>
    /// Keyword and culture are both pt-BR; twelfth of the currency formats FormatFinder tries.
    /// </summary>
    public class BrazilianAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "pt-BR");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "pt-BR");
        }
    }

    /// <summary>
    /// Matches raw formats containing "en-UK" and formats them under the en-GB culture; fifth
    /// currency format tried.
    /// </summary>
    public class BritishAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "en-UK");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "en-GB");
        }
    }

    /// <summary>
    /// Matches "zh-CN", which does not overlap the Taiwanese "zh-TW" keyword; sixth currency format
    /// tried.
    /// </summary>
    public class ChineseAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "zh-CN");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "zh-CN");
        }
    }

    /// <summary>
    /// Keyword and culture cs-CZ; eighth currency format tried.
    /// </summary>
    public class CzechsAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "cs-CZ");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "cs-CZ");
        }
    }

    /// <summary>
    /// Keyword and culture da-DK; seventh currency format tried, just before the Czech one.
    /// </summary>
    public class DanishAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "da-DK");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "da-DK");
        }
    }

    /// <summary>
    /// Keyword and culture nl-NL; ninth currency format tried.
    /// </summary>
    public class DutchAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "nl-NL");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "nl-NL");
        }
    }

    /// <summary>
    /// Matches raw formats containing "ee-EE" but formats them under the et-EE culture; thirteenth
    /// currency format tried.
    /// </summary>
    public class EstonianAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "ee-EE");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "et-EE");
        }
    }

    /// <summary>
    /// Keyword and culture fi-FI; fourteenth currency format tried.
    /// </summary>
    public class FinishAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "fi-FI");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "fi-FI");
        }
    }

    /// <summary>
    /// Keyword and culture fr-FR; fourth currency format tried.
    /// </summary>
    public class FrenchAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "fr-FR");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "fr-FR");
        }
    }

    /// <summary>
    /// Keyword and culture de-DE. It is the first currency format tried, so it wins over the rest
    /// when a raw string holds several keywords.
    /// </summary>
    public class GermanAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "de-DE");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "de-DE");
        }
    }

    /// <summary>
    /// Keyword and culture he-IL; fifteenth currency format tried.
    /// </summary>
    public class HebrewAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "he-IL");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "he-IL");
        }
    }

    /// <summary>
    /// Keyword and culture hu-HU; sixteenth currency format tried.
    /// </summary>
    public class HungarianAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "hu-HU");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "hu-HU");
        }
    }

    /// <summary>
    /// Keyword and culture it-IT; tenth currency format tried.
    /// </summary>
    public class ItalianAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "it-IT");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "it-IT");
        }
    }

    /// <summary>
    /// Keyword and culture ja-JP; seventeenth currency format tried.
    /// </summary>
    public class JapaneseAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "ja-JP");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "ja-JP");
        }
    }

    /// <summary>
    /// Keyword and culture ko-KR; eighteenth currency format tried.
    /// </summary>
    public class KoreanAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "ko-KR");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "ko-KR");
        }
    }

    /// <summary>
    /// Keyword and culture fa-IR; nineteenth currency format tried.
    /// </summary>
    public class PersianAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "fa-IR");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "fa-IR");
        }
    }

    /// <summary>
    /// Keyword and culture ru-RU; twentieth currency format tried.
    /// </summary>
    public class RussianAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "ru-RU");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "ru-RU");
        }
    }

    /// <summary>
    /// Keyword and culture es-ES; eleventh currency format tried.
    /// </summary>
    public class SpanishAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "es-ES");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "es-ES");
        }
    }

    /// <summary>
    /// Keyword and culture de-CH; third currency format tried, after German and American. It shares
    /// only the "de-" prefix with the German keyword, so neither matches the other's strings.
    /// </summary>
    public class SwissAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "de-CH");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "de-CH");
        }
    }

    /// <summary>
    /// Keyword and culture zh-TW; twenty-first currency format tried.
    /// </summary>
    public class TaiwaneseAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "zh-TW");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "zh-TW");
        }
    }

    /// <summary>
    /// Keyword and culture tr-TR; last of the 22 currency formats, tried only when every earlier
    /// format declines.
    /// </summary>
    public class TurkishAccountingFormat : CurrencyFormat
    {
        public override bool CanHandle(string rawformat)
        {
            return CanHandle(rawformat, "tr-TR");
        }

        public override string GetFormattedString(double value)
        {
            return GetFormattedString(value, "tr-TR");
        }
    }
}
