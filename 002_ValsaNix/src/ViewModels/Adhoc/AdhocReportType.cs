/*
 * Distinguishes an ad hoc report from a stored view.
 */
namespace ValsaNix.ViewModels.Adhoc
{
    public enum AdhocReportType
    {
        Adhoc,
        StoredView
    }
}
