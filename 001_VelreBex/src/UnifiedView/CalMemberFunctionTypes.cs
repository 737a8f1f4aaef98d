/*
 * Aggregate functions, sum, min, max and average, numbered from zero.
 */
using VelreBex.UnifiedView.Model;
using VelreBex.UnifiedView.DatabaseServer;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView
{
    public enum CalMemberFunctionTypes
    {
        Sum = 0,
        Min = 1,
        Max = 2,
        Average = 3,
    }
}
