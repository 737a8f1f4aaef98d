/*
 * Twelve sort and filter modes, zero to eleven: consolidation, ascending and descending orders,
 * their reverses, pick-list variants, stored subsets and no filter.
 */
using Newtonsoft.Json;

namespace VelreBex.UnifiedView
{
    public enum SortingFilterType
    {
        HeaderSortingFilter = 0,
        SortConsolidationOrder = 1,
        SortAscending = 2,
        SortDescending = 3,
        ReverseSortConsolidationOrder = 4,
        ReverseSortAscending = 5,
        ReverseSortDescending = 6,
        PickListDefinitionOrder = 7,
        PickListAscending = 8,
        PickListDescending = 9,
        StoredSubsetAsis = 10,
        NoFilter = 11
    }
}
