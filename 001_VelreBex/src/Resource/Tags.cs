/*
 * NewTag returns the shared counter, starting at 1, and then increments it.
 */
namespace VelreBex.Resource
{
    public class Tags
    {
        public static int NewTag => currentTag++;
        public static int CurrentTag => currentTag;

        private static int currentTag = 1;
    }
}
