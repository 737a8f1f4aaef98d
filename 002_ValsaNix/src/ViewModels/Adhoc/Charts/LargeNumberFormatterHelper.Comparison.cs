using System;

namespace ValsaNix.ViewModels.Adhoc.Charts
{
    public partial class LargeNumberFormatterHelper
    {
        /// <summary>
        /// True when the two numbers differ, e.g. a value and its floor when it has a fraction.
        /// </summary>
        private static bool CompareIfUnequal(double first, double second)
        {
            return Math.Abs(first - second) > double.Epsilon;
        }
    }
}
