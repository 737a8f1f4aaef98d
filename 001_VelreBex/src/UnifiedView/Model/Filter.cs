using System;
using System.Linq;
using Equ;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Model
{
    /// <summary>
    /// Filter class.
    /// Representing a filter for a given dimension on the OLAP server.
    /// </summary>
    public class Filter : MemberwiseEquatable<Filter>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Filter"/> class.
        /// </summary>
        /// <param name="definition">Item containing the filter information delimited by a semicolon: Filter Name + Global Filter Indicator.</param>
        public Filter(string definition)
        {
            // The definition must hold at least name and global flag, as in "Sales";true.
            // Surrounding quotes are stripped from the name.
            var parameter = definition.Split(';');
            if (parameter.Count() < 2)
            {
                // With fewer than two parts the filter stays with a null name and IsGlobal false.
                return;
            }

            this.Name = parameter[0].Trim( '"' );
            // Convert.ToBoolean throws FormatException for text other than true or false, ignoring
            // case.
            this.IsGlobal = Convert.ToBoolean(parameter[1]);
        }

        /// <summary>
        /// Gets or sets the name of the filter.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is global].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is global]; otherwise, <c>false</c>.
        /// </value>
        public bool IsGlobal { get; set; }
    }
}
