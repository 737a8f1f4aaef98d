/*
 * Groups constants for the ad hoc grid views: layer numbers for cells, backgrounds and separators,
 * and string ids for decoration kinds.
 */
namespace ValsaNix.Views.AdHoc
{
    /// <summary>
    /// Same z-index values as ValsaNix.ViewModels.Adhoc.ZIndex; a change to one should be made to
    /// the other.
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// Value cells use 21–29, header rows and columns 30–56, and the corner 60–61. Header row
        /// cells (55) rank above header column cells (50).
        /// </summary>
        public static class ZIndex
        {
            public const int ValueCell = 21;
            public const int ValueRowSeperator = 29;
            public const int ValueColumnSeperator = 28;

            public const int HeaderRowBackground = 31;
            public const int HeaderRowCell = 55;
            public const int HeaderRowSeperator = 56;

            public const int HeaderColumnBackground = 30;
            public const int HeaderColumnCell = 50;
            public const int HeaderColumnSeperator = 51;

            public const int HeaderCornerBackground = 60;
            public const int HeaderCornerCell = 61;
            public const int HeaderCornerSeperator = 61;
        }

        /// <summary>
        /// Identifiers for header backgrounds and for vertical and horizontal separators. Changing
        /// a value changes the id seen by every user of the constant.
        /// </summary>
        public static class DecorationId
        {
            public const string HeaderBackground = "headerBackground";
            public const string VerticalSeperator = "v-seperator";
            public const string HorizontalSeperator = "h-seperator";
        }
    }
}
