using System;

namespace VelreBex.UnifiedView.Model
{
    /// <summary>
    /// Keep Values in sync with libkalium!
    /// </summary>
    public enum AxisElementType
    {
        /// <summary>
        /// Rule is 3 and Consolidated is 4, so the numbers do not follow the order of declaration.
        /// </summary>
        Unkown = 0,
        Numeric = 1,
        String = 2,
        Consolidated = 4,
        Rule = 3
    }
}
