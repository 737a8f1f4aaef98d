/*
 * Builds per-row, per-column and per-cell decorators from a ViewData's axis elements, then applies
 * them to display elements on request. RefineStyleFormat resets and fills the three tables row by
 * row. ApplyStyleFormat only reads them, so it must follow a refine for the same data. For each
 * cell, a row style wins, then a column style that carries a value, then a freshly fetched column
 * style, then the last styled header, then a default header decorator. Subclasses choose the
 * factory, the header key and the ordered candidate names per position.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Splat;
using VelreBex.UnifiedView.Model;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public abstract class StyleFormatExtractor : IStyleFormatExtractor, IEnableLogger
    {
        /// <summary>
        /// Row index maps to a row decorator and column index to a column decorator, while value
        /// decorators are indexed [row][column]; all three are replaced on every refine.
        /// </summary>
        protected Dictionary<int, IDecorator> rowDecoratorDict;
        protected Dictionary<int, IDecorator> columnDecoratorDict;
        protected IList<IList<IDecorator>> decoratorsList;

        protected abstract IDecoratorFactory DecoratorFactory { get; }

        protected abstract string HeaderStyleFormatConstant { get; }

        public abstract IList<string> GetTheStyleFormatNameList(int index, int length);

        /// <summary>
        /// Because the tables start empty, calling ApplyStyleFormat before any refine hits a
        /// missing key, which is logged rather than thrown.
        /// </summary>
        protected StyleFormatExtractor()
        {
            rowDecoratorDict = new Dictionary<int, IDecorator>();
            columnDecoratorDict = new Dictionary<int, IDecorator>();
            decoratorsList = new List<IList<IDecorator>>();
        }

        public void RefineStyleFormat(ViewData data)
        {
            // Tables are reset before parsing, so a failed refine leaves only what was built
            // before the exception, never entries from earlier data.
            rowDecoratorDict = new Dictionary<int, IDecorator>();
            columnDecoratorDict = new Dictionary<int, IDecorator>();
            decoratorsList = new List<IList<IDecorator>>();
            try
            {
                TryRefineStyleFormat(data);
            }
            catch (Exception ex)
            {
                this.Log().Info("Refine style format: ", ex.Message);
            }
        }

        public void ApplyStyleFormat(int rowIndex, int columnIndex,
                                     IDecorated decorated, DecoratorType decoratorType)
        {
            try
            {
                TryApplyStyleFormat(rowIndex, columnIndex, decorated, decoratorType);
            }
            catch (Exception ex)
            {
                this.Log().Info("Apply style format: ", ex.Message);
            }
        }

        private void TryRefineStyleFormat(ViewData data)
        {
            // Rows are counted from the first row axis level and columns from the first column
            // axis level.
            for (int i = 0; i < data.Rows[0].Count; i++)
            {
                RefineStyleFormatForEachRow(data, i);
            }
        }

        private void RefineStyleFormatForEachRow(ViewData data, int i)
        {
            var rowDecorator = RefineRowStyleFormat(data, i);
            RefineColumnsStyleFormat(data, i, rowDecorator);
        }

        private IDecorator RefineRowStyleFormat(ViewData data, int i)
        {
            // A new inner list is added for each row before its cells, so decoratorsList[i] exists
            // during the column loop.
            decoratorsList.Add(new List<IDecorator>());
            IDecorator rowDecorator = FetchStyle(data.Rows, CellType.Row, i, 0);
            if (rowDecorator != null)
            {
                rowDecoratorDict[i] = rowDecorator;
            }
            else
            {
                rowDecoratorDict[i] = DecoratorFactory.CreateDecorator(i, 0, CellType.Row);
            }
            // Returns the fetched decorator, not the fallback stored above, so null tells the
            // column step that the row has no style of its own.
            return rowDecorator;
        }

        private void RefineColumnsStyleFormat(ViewData data, int i, IDecorator rowDecorator)
        {
            for (int j = 0; j < data.Columns[0].Count; j++)
            {
                RefineStyleFormatForEachColumn(data, i, rowDecorator, j);
            }
        }

        private void RefineStyleFormatForEachColumn(ViewData data, int i, IDecorator rowDecorator, int j)
        {
            // Captured before the row branch, so that branch only creates a column decorator when
            // no earlier row made one.
            bool columnExists = columnDecoratorDict.ContainsKey(j);
            if (rowDecorator != null)
            {
                CreateDecoratorBasedOnRowDecorator(i, rowDecorator, j);
                CreateColumnDecoratorIfItDoesNotExist(data, i, j, columnExists);
            }
            else if (columnExists && columnDecoratorDict[j].HasValue)
            {
                CreateDecoratorBasedOnColumnDecorator(i, j);
            }
            else
            {
                CreateColumnAndValuesDecorators(data, i, j);
            }
        }

        private void CreateColumnAndValuesDecorators(ViewData data, int i, int j)
        {
            // When a column style is found, the same instance serves as this cell's decorator and
            // as the column decorator, keeping the row and column it was created at.
            var spreadBestColumnDecorator = FetchStyle(data.Columns, CellType.Column, i, j);
            if (spreadBestColumnDecorator != null)
            {
                decoratorsList[i].Add(spreadBestColumnDecorator);
                columnDecoratorDict[j] = spreadBestColumnDecorator;
            }
            else
            {
                CreateDecoratorIfColumnDoesNotHaveStyle(data, i, j);
            }
        }

        /// <summary>
        /// The column gets a default decorator, while the cell falls back to the header style or a
        /// default header decorator.
        /// </summary>
        private void CreateDecoratorIfColumnDoesNotHaveStyle(ViewData data, int i, int j)
        {
            columnDecoratorDict[j] = DecoratorFactory.CreateDecorator(i, j, CellType.Column);
            var headerStyle = FetchHeaderStyle(data, i, j);
            if (headerStyle != null)
            {
                decoratorsList[i].Add(headerStyle);
            }
            else
            {
                decoratorsList[i].Add(DecoratorFactory.CreateDecorator(i, j, CellType.Header));
            }
        }

        private void CreateDecoratorBasedOnColumnDecorator(int i, int j)
        {
            // The factory receives the column decorator and the cell position to build this cell's
            // own decorator.
            var decorator = DecoratorFactory.CreateDecorator(i, j, columnDecoratorDict[j]);
            decoratorsList[i].Add(decorator);
        }

        private void CreateColumnDecoratorIfItDoesNotExist(ViewData data, int i,
                                                           int j, bool columnExists)
        {
            if (!columnExists)
            {
                CreateColumnDecorator(data, i, j);
            }
        }

        private void CreateColumnDecorator(ViewData data, int i, int j)
        {
            var columnStyle = FetchStyle(data.Columns, CellType.Column, i, j);
            if (columnStyle != null)
            {
                columnDecoratorDict[j] = columnStyle;
            }
            else
            {
                columnDecoratorDict[j] = DecoratorFactory.CreateDecorator(i, j, CellType.Column);
            }
        }

        private void CreateDecoratorBasedOnRowDecorator(int i, IDecorator rowDecorator, int j)
        {
            var decorator
            = DecoratorFactory.CreateDecorator(i, j, rowDecorator);
            decoratorsList[i].Add(decorator);
        }

        private IDecorator FetchHeaderStyle(ViewData data, int rowIndex, int columnIndex)
        {
            // Takes the last header row in which any element has a style or format entry, then
            // checks only that row's first element for the key; the position arguments only place
            // the created decorator.
            var header = data.Headers?.LastOrDefault(c =>
                             c.Any(d => d.StyleFormatDict.Count > 0));
            var headerElement = header?.FirstOrDefault();
            if (headerElement != null &&
                    headerElement.StyleFormatDict.ContainsKey(HeaderStyleFormatConstant))
            {
                var headerStyleFormat = headerElement.StyleFormatDict[HeaderStyleFormatConstant];
                return DecoratorFactory.CreateDecorator(rowIndex, columnIndex,
                                                        headerStyleFormat, CellType.Header);
            }
            return null;
        }

        private IDecorator FetchStyle(IList<IList<AxisElement>> element,
                                      CellType cellType, int rowIndex, int columnIndex)
        {
            // Rows are looked up by rowIndex and columns by columnIndex, always in the first axis
            // level. The first candidate name present wins, e.g. row 0 of 5 with the style names
            // tries StyleFirst, then StyleOdd, then Style.
            int index = cellType == CellType.Row ? rowIndex : columnIndex;
            var axisElement = element[0][index];
            var styleFormatNameList = GetTheStyleFormatNameList(index, element[0].Count);
            foreach (string styleFormatName in styleFormatNameList)
            {
                if (axisElement.StyleFormatDict.ContainsKey(styleFormatName))
                {
                    var styleFormat = axisElement.StyleFormatDict[styleFormatName];
                    var dec = DecoratorFactory.CreateDecorator(rowIndex, columnIndex,
                                                               styleFormat, cellType);
                    return dec;
                }
            }
            return null;
        }

        private void TryApplyStyleFormat(int rowIndex, int columnIndex,
                                         IDecorated decorated, DecoratorType decoratorType)
        {
            // Other decorator types do nothing; a missing row or column key or an out-of-range
            // cell index throws and is logged by ApplyStyleFormat.
            switch (decoratorType)
            {
                case DecoratorType.Column:
                    columnDecoratorDict[columnIndex].SetDecoration(decorated);
                    break;
                case DecoratorType.Row:
                    rowDecoratorDict[rowIndex].SetDecoration(decorated);
                    break;
                case DecoratorType.Value:
                    decoratorsList[rowIndex][columnIndex].SetDecoration(decorated);
                    break;
            }
        }

    }
}
