/*
 * Transposes the value grid of a ViewData into a new ViewData. Whenever the grid's dimensions
 * don't match the row and column definitions, it returns the input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreBex.UnifiedView.Model;

namespace ValsaNix.Extensions
{
    public static class ViewDataExtension
    {
        /// <summary>
        /// Switch 'ViewData.Values'[r][c] to 'ViewData.Values'[c][r]
        /// </summary>
        public static ViewData ReverseValues(this ViewData viewData)
        {
            // Nothing is transposed unless the columns, rows and values are all present and
            // non-empty, and the number of value rows equals Rows[0].Count.
            if (viewData.Columns == null ||
                viewData.Rows == null ||
                viewData.Values == null ||
                viewData.Columns.Count == 0 ||
                viewData.Rows.Count == 0 ||
                viewData.Values.Count != viewData.Rows[0].Count)
            {
                return viewData;
            }

            var newValues = new List<IList<double?>>();
            // The output holds Columns[0].Count lists of Rows[0].Count entries each. With 2 rows
            // and 3 columns, a 2×3 Values grid becomes 3×2, where newValues[c][r] = Values[r][c].
            for (var c = 0; c < viewData.Columns[0].Count; c++)
            {
                var inner = new List<double?>();

                for (var r = 0; r < viewData.Rows[0].Count; r++)
                {
                    // Any row whose length differs from Columns[0].Count aborts the whole
                    // transpose and discards the partial result.
                    if (viewData.Values[r].Count != viewData.Columns[0].Count)
                    {
                        return viewData;
                    }

                    if (viewData.Values[r][c] is {} value)
                    {
                        inner.Add(value);
                    }
                    else
                    {
                        inner.Add(null);
                    }
                }

                newValues.Add(inner);
            }

            // Columns, Headers, Rows and the timestamp are shared with the source by reference,
            // and only Values is new.
            var newViewData = new ViewData
            {
                Columns = viewData.Columns,
                Headers = viewData.Headers,
                Rows = viewData.Rows,
                StoredTimestamp = viewData.StoredTimestamp,
                Values = newValues
            };

            return newViewData;
        }
    }
}
