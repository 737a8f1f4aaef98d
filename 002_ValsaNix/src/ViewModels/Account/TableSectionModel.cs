using System.Collections.Generic;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// One titled section of a table and the cells it holds.
    /// </summary>
    public class TableSectionModel : ITableSectionModel
    {
        /// <summary>
        /// Gets or sets the cells of the section, in the order they are shown.
        /// </summary>
        public IList<ITableCellModel> Cells { get; set; } = new List<ITableCellModel>();

        /// <summary>
        /// Gets or sets the section title; null or empty shows no title.
        /// </summary>
        public string Title { get; set; }
    }
}
