/*
 * Load states from Inital, the zero default, to Finished or Failed.
 */
namespace VelreBex.Resource
{
    public enum State
    {
        Inital = 0,
        Loading = 1,
        Finished = 2,
        Failed = 3
    }
}
