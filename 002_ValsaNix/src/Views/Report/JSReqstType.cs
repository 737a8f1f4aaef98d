/*
 * Request kinds of JSReqstType, covering sizes, loading state, dynamic load, active reports, top
 * report name and None.
 */
namespace ValsaNix.Views.Report
{
    public enum JSReqstType
    {
        Size,
        Width,
        Height,
        LoadingState,
        None,
        DynamicLoad,
        ActiveReports,
        TopReportName
    }
}
