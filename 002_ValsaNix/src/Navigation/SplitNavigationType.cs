/*
 * Chooses whether split navigation replaces or stacks, on either the detail or the master side.
 */
namespace ValsaNix.Navigation
{
    public enum SplitNavigationType
    {
        ReplaceOnDetail,
        StackOnDetail,
        ReplaceOnMaster,
        StackOnMaster
    }
}
