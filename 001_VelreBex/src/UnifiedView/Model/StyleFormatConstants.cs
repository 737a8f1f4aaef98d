/*
 * Fixed key names for style and format settings, each a get-only property returning the same
 * string. The Format and Style keys begin with '$', and the size keys begin with '*'.
 */
namespace VelreBex.UnifiedView.Model
{
    public static class StyleFormatConstants
    {
        public static string Format { get; } = "$Format";
        public static string FormatFirst { get; } = "$FormatFirst";
        public static string FormatLast { get; } = "$FormatLast";
        public static string Style { get; } = "$Style";
        public static string StyleOdd { get; } = "$StyleOdd";
        public static string StyleEven { get; } = "$StyleEven";
        public static string StyleFirst { get; } = "$StyleFirst";
        public static string StyleLast { get; } = "$StyleLast";
        /// <summary>
        /// Width and height keys come as base, First and Last variants; Style adds Odd and Even.
        /// </summary>
        public static string ColumnWidth { get; } = "*ColumnWidth";
        public static string ColumnWidthFirst { get; } = "*ColumnWidthFirst";
        public static string ColumnWidthLast { get; } = "*ColumnWidthLast";
        public static string RowHeight { get; } = "*RowHeight";
        public static string RowHeightFirst { get; } = "*RowHeightFirst";
        public static string RowHeightLast { get; } = "*RowHeightLast";
    }
}
