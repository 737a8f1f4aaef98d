namespace VelreBex.UnifiedView
{
    /// <summary>
    /// How a view expands its elements; stored by name in the view's expandMode element, Manual
    /// when the element is missing.
    /// </summary>
    public enum ExpandMode
    {
        Manual = 0,
        Auto = 1
    }
}
