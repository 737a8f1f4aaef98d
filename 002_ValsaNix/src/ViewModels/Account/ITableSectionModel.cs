/*
 * A titled section of a table that holds an ordered list of cell models.
 */
using System.Collections.Generic;

namespace ValsaNix.ViewModels.Account
{
    public interface ITableSectionModel
    {
        IList<ITableCellModel> Cells { get; }
        string Title { get; }
    }
}
