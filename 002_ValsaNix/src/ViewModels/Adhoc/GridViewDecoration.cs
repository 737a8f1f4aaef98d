/*
 * Builds the decorations drawn around a grid with header rows and columns: header backgrounds and
 * one-unit separator lines. Each factory method returns GridViewDecoration objects with an
 * identifier, a reference IndexPath, a ZIndex, a color and a CalculateFrame closure. The closure
 * is called with the IGridLayoutManager and measures from its cell rectangles and VisibleRect, so
 * a frame is known only once the layout exists, and it follows the visible area. The ZIndex values
 * rank the pieces: corner 60–61, header separators 51–56, header backgrounds 30–31, cell
 * separators 28–29.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Adhoc
{
    public class GridViewDecoration
    {
        private static readonly Color SeperatorColor = new Color(0.81, 0.81, 0.81, 1);

        /// <summary>
        /// Looked up in the application resources on each access, so each header background takes
        /// the resource value current when it is created.
        /// </summary>
        private static Color HeaderBackgroundColor => (Color) Application.Current.Resources["BackgroundColor"];

        public string Identifier { get; set; }

        /// <summary>Originating index path representing the thing we're decorating (i.e. cell)</summary>
        public IndexPath IndexPath { get; set; }

        public int ZIndex { get; set; }

        /// <summary>The background color for the decoration</summary>
        public Color Color { get; set; }

        /// <summary>A closure that knows how to calculate it's frame in the grid</summary>
        public Func<IGridLayoutManager, Rectangle> CalculateFrame { get; set; }

        public static GridViewDecoration RowHeaderBackground(int headerRows, int headerColumns)
        {
            var referenceIndexPath = new IndexPath(headerRows - 1, headerColumns);
            // Strip left of and below the corner cell, running down to the visible bottom. With
            // the corner at Right 120, Bottom 40 and VisibleRect (0, 0, 400, 600), the frame is
            // (0, 40, 120, 560).
            Func<IGridLayoutManager, Rectangle> calculateFrame = layout =>
            {
                // headerRows and headerColumns are counts, so the corner cell is at (headerRows -
                // 1, headerColumns - 1).
                var cornerCell = layout.GetRectFor(new IndexPath(headerRows - 1, headerColumns - 1));
                return new Rectangle(layout.VisibleRect.Left, cornerCell.Bottom, cornerCell.Right - layout.VisibleRect.Left,
                    layout.VisibleRect.Bottom - cornerCell.Bottom);
            };

            return HeaderBackground(referenceIndexPath, 31, calculateFrame);
        }

        public static GridViewDecoration ColumnHeaderBackground(int headerRows, int headerColumns)
        {
            var referenceIndexPath = new IndexPath(headerRows, headerColumns - 1);
            // Strip right of the corner cell, from the visible top down to the corner's bottom;
            // with the same numbers the frame is (120, 0, 280, 40).
            Func<IGridLayoutManager, Rectangle> calculateFrame = layout =>
            {
                var cornerCell = layout.GetRectFor(new IndexPath(headerRows - 1, headerColumns - 1));
                return new Rectangle(cornerCell.Right, layout.VisibleRect.Top, layout.VisibleRect.Right - cornerCell.Right,
                    cornerCell.Bottom - layout.VisibleRect.Top);
            };

            return HeaderBackground(referenceIndexPath, 30, calculateFrame);
        }

        public static GridViewDecoration CornerHeaderBackground(int headerRows, int headerColumns)
        {
            var referenceIndexPath = new IndexPath(headerRows - 1, headerColumns - 1);
            // From the visible top-left to the corner cell's bottom-right, giving (0, 0, 120, 40)
            // with the same numbers.
            Func<IGridLayoutManager, Rectangle> calculateFrame = layout =>
            {
                var cornerCell = layout.GetRectFor(referenceIndexPath);
                return new Rectangle(layout.VisibleRect.Left, layout.VisibleRect.Top, cornerCell.Right - layout.VisibleRect.Left,
                    cornerCell.Bottom - layout.VisibleRect.Top);
            };

            return HeaderBackground(referenceIndexPath, 60, calculateFrame);
        }

        /// <summary>
        /// The public separator methods differ only in ZIndex and in whether each line covers one
        /// cell or runs to the edge of the visible area.
        /// </summary>
        public static IEnumerable<GridViewDecoration> VerticalCellSeperators(IList<IndexPath> indexPaths)
        {
            return VerticalSeperators(indexPaths, 28, false);
        }

        public static IEnumerable<GridViewDecoration> RowHeaderVerticalSeperators(IList<IndexPath> indexPaths)
        {
            return VerticalSeperators(indexPaths, 56, false);
        }

        public static IEnumerable<GridViewDecoration> HorizontalCellSeperators(IList<IndexPath> indexPaths)
        {
            return HorizontalSeperators(indexPaths, 29, false);
        }

        public static IEnumerable<GridViewDecoration> ColumnHeaderHorizontalSeperators(IList<IndexPath> indexPaths)
        {
            return HorizontalSeperators(indexPaths, 51, false);
        }

        public static IEnumerable<GridViewDecoration> ColumnHeaderVerticalSeperator(IList<IndexPath> indexPaths)
        {
            return VerticalSeperators(indexPaths, 51, true);
        }

        public static IEnumerable<GridViewDecoration> CornerVerticalSeperator(IList<IndexPath> indexPaths)
        {
            return VerticalSeperators(indexPaths, 61, true);
        }

        public static IEnumerable<GridViewDecoration> RowHeaderHorizontalSperators(IList<IndexPath> indexPaths)
        {
            return HorizontalSeperators(indexPaths, 56, true);
        }

        public static IEnumerable<GridViewDecoration> CornerHorizontalSperators(IList<IndexPath> indexPaths)
        {
            return HorizontalSeperators(indexPaths, 61, true);
        }

        private static GridViewDecoration HeaderBackground(IndexPath referenceIndexPath, int zIndex, Func<IGridLayoutManager, Rectangle> calculateFrame)
        {
            return new GridViewDecoration
            {
                Identifier = "header_background",
                IndexPath = referenceIndexPath,
                ZIndex = zIndex,
                Color = HeaderBackgroundColor,
                CalculateFrame = calculateFrame
            };
        }

        /// <summary>
        /// Select is deferred, so each enumeration of the result builds new decoration objects;
        /// each closure captures its own indexPath.
        /// </summary>
        private static IEnumerable<GridViewDecoration> VerticalSeperators(IList<IndexPath> indexPaths, int zIndex, bool onlyCell)
        {
            return indexPaths.Select(indexPath =>
                new GridViewDecoration
                {
                    Identifier = "vertical_seperator",
                    IndexPath = indexPath,
                    ZIndex = zIndex,
                    Color = SeperatorColor,
                    CalculateFrame = layout =>
                    {
                        // Cell-only: a one-unit line on the cell's right edge, the full height of
                        // the cell.
                        if (onlyCell)
                        {
                            var cellRect = layout.GetRectFor(indexPath);
                            return new Rectangle(cellRect.Right - 1, cellRect.Top, 1, cellRect.Height);
                        }
                        // Otherwise the line hangs from the cell one row above. For path (2, 3) it
                        // starts at the bottom of cell (1, 3), one unit left of that cell's right
                        // edge, and runs to the visible bottom.
                        var cornerCell = layout.GetRectFor(new IndexPath(indexPath.Row - 1, indexPath.Column));
                        return new Rectangle(cornerCell.Right - 1, cornerCell.Bottom, 1, layout.VisibleRect.Bottom - cornerCell.Bottom);
                    }
                }
            );
        }

        private static IEnumerable<GridViewDecoration> HorizontalSeperators(IList<IndexPath> indexPaths, int zIndex,
            bool onlyCell)
        {
            return indexPaths.Select(indexPath =>
                new GridViewDecoration
                {
                    Identifier = "horizontal-sepator",
                    IndexPath = indexPath,
                    ZIndex = zIndex,
                    Color = SeperatorColor,
                    CalculateFrame = layout =>
                    {
                        // Cell-only: a one-unit line along the cell's bottom edge, the full width
                        // of the cell.
                        if (onlyCell)
                        {
                            var cellRect = layout.GetRectFor(indexPath);
                            return new Rectangle(cellRect.Left, cellRect.Bottom - 1, cellRect.Width, 1);
                        }

                        // Otherwise the line starts at the right edge of the cell one column to
                        // the left, one unit above its bottom, and runs to the visible right edge.
                        var cornerCell = layout.GetRectFor(new IndexPath(indexPath.Row, indexPath.Column - 1));
                        return new Rectangle(cornerCell.Right, cornerCell.Bottom - 1, layout.VisibleRect.Right - cornerCell.Right, 1);
                    }
                }
            );
        }
    }

    /// <summary>
    /// Row and column pair, used as a decoration's reference and to ask the layout manager for a
    /// cell rectangle.
    /// </summary>
    public struct IndexPath
    {
        public IndexPath(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; set; }
        public int Column { get; set; }
    }
}
