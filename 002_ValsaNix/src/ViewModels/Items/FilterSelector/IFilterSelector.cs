/*
 * Maps a FilterType to its IFilter, and reports whether that filter is available under a given
 * parent group.
 */
using VelreBex.Model.Item;
using ValsaNix.ViewModels.Items.Filter;

namespace ValsaNix.ViewModels.Items.FilterSelector
{
    public interface IFilterSelector
    {
        IFilter GetFilter(FilterType filterType);
        bool IsFilterAvailable(FilterType filterType, Group parentItem);
    }
}
