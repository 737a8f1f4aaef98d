using VelreBex.UnifiedView.DatabaseServer;
using VelreBex.UnifiedView.Model;
using System.Threading.Tasks;

namespace VelreBex.UnifiedView
{
    /// <summary>
    /// Expand state of an element; Partial lies between fully collapsed and fully expanded.
    /// </summary>
    public enum ExpandState
    {
        Collapsed = 0,
        Expanded,
        Partial
    }

    public interface IUnifiedView
    {
        #region Interface

        /// <summary>
        /// Identifier of this view.
        /// </summary>
        string Guid { get; set; }

        /// <summary>
        /// Name of the DB to open
        /// </summary>
        string Database { get; set; }

        /// <summary>
        /// Name of the Cube to open
        /// </summary>
        string Cube { get; set; }

        int PathMode { get; }

        /// <summary>
        /// Subset definition at the given position on the axis.
        /// </summary>
        SubsetDef SubsetDefForAxisPosition(AxisType axis, int position);
        /// <summary>
        /// Subset definition with the given id.
        /// </summary>
        SubsetDef SubsetDefForId(string id);
        /// <summary>
        /// Subset with the given id.
        /// </summary>
        Subset SubsetForId(string id);

        /// <summary>
        /// Toggles the element; when expandCollapseAll is true every level below it is changed too.
        /// </summary>
        Task ExpandCollapse(IDatabaseServer server, AxisElement axisElement, bool expandCollapseAll);

        /// <summary>
        /// Returns the current state of the UnifiedView in XML. You will need this to restore the same state
        /// at a later point. The formatted XML is verbose and should be used for debugging. Default is not formatted.
        /// </summary>
        /// <returns></returns>
        string ToXml(bool formatted = false);

        #endregion
    }
}
