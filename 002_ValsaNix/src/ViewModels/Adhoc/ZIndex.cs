/*
 * Layer numbers for ad hoc grid elements. Value layers use 21–29, column headers 30–51, row
 * headers 31–56 and the corner 60–61. The same numbers are repeated in Views.AdHoc.Const.ZIndex.
 */
namespace ValsaNix.ViewModels.Adhoc
{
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
}
