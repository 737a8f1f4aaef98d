/*
 * Converts a double to float by explicit cast, rounding away extra precision.
 */
namespace ValsaNix.Droid.CustomRenderers.Helpers
{
    public static class ExtensionMethods
    {
        public static float ToFloat(this double dbl)
        {
            return (float)dbl;
        }
    }
}
