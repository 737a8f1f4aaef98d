/*
 * Queries a database server for dimensions, axis elements, axis sizes and filters, mostly
 * asynchronously; element name and id lookups are synchronous.
 */
using VelreBex.UnifiedView.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelreBex.UnifiedView.DatabaseServer
{
    public interface IDatabaseServer
    {
        string GetElementNameFromId(string database, string dimension, int id);

        int GetElementIdFromName(string database, string dimension, string element);

        Task<Dimension> GetDimension(string database, string dimension);

        /// <summary>
        /// Finds an axis element in a view by dimension id and element index.
        /// </summary>
        Task<AxisElement> GetAxisElement(UnifiedView view, string dimensionId, int elementIndex);

        /// <summary>
        /// Overload that finds the element by axis, subset index and element index.
        /// </summary>
        Task<AxisElement> GetAxisElement(UnifiedView view, AxisType axis, int subsetIndex, int elementIndex);

        Task<uint> GetAxisSize(UnifiedView view, AxisType axis);

        Task<IList<string>> GetDimensions(string database, string cube);

        Task<SubsetDict> GetFilters(string database, IList<string> dimensionNames, bool global);
    }
}
