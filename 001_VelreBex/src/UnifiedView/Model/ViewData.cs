using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using VelreBex.Request;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Model
{
    /// <summary>
    /// ViewData class.
    /// Describes the displayed axis lines.
    /// </summary>
    public class ViewData: IResponse
    {
        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        /// <value>
        /// The rows.
        /// </value>
        public IList<IList<AxisElement>> Rows { get; set; }

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>
        /// The columns.
        /// </value>
        public IList<IList<AxisElement>> Columns { get; set; }

        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        /// <value>
        /// The headers.
        /// </value>
        public IList<IList<AxisElement>> Headers { get; set; }

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        public IList<IList<double?>> Values { get; set; }

        /// <summary>
        /// Gets the elements for a given axis.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <returns></returns>
        public IList<IList<AxisElement>> ElementsForAxis(AxisType axis)
        {
            // Unknown axis values fall through to an empty list, while a known axis returns its
            // property even when that is null.
            switch (axis)
            {
                case AxisType.Row:
                    return this.Rows;
                case AxisType.Column:
                    return this.Columns;
                case AxisType.Header:
                    return this.Headers;
            }
            return new List<IList<AxisElement>>();
        }

        /// <summary>
        /// Gets or sets the stored timestamp.
        /// </summary>
        /// <value>
        /// The stored timestamp.
        /// </value>
        [JsonIgnore]
        public System.DateTime StoredTimestamp { get; set; } = System.DateTime.UtcNow;

    }
}
