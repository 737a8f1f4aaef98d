/*
 * Axis drill states and the four axis types, both numbered from zero.
 */
namespace VelreBex.UnifiedView.Model
{
    public enum AxisDrillState
    {
        None = 0,
        Collapsed = 1,
        Expaned = 2
    }

    public enum AxisType
    {
        Header = 0,
        Row = 1,
        Column = 2,
        Side = 3
    }
}
