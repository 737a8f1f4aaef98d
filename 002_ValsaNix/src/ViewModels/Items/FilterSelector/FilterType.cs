/*
 * The kinds of item filter that the filter selector can supply.
 */
namespace ValsaNix.ViewModels.Items.FilterSelector
{
    public enum FilterType
    {
        ItemType,
        ItemTypeWithTag,
        Favorite,
        History,
        Offline,
    }
}
