using System.Collections.Generic;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// A titled group of cells for a grouped list view.
    /// </summary>
    public class TableCellGroup : List<ITableCellModel>
    {
        public TableCellGroup(string sectionTitle)
        {
            SectionTitle = sectionTitle;
        }

        /// <summary>
        /// Gets the title shown above the group.
        /// </summary>
        public string SectionTitle { get; }
    }
}
