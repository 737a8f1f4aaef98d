/*
 * Report view states: displaying, loading, session expired, failed, resizing and None.
 */
namespace ValsaNix.Views.Report
{
    public enum State
    {
        Displaying,
        Loading, 
        SessionExpired, 
        Failed,
        Resizing,
        None
    }
}
