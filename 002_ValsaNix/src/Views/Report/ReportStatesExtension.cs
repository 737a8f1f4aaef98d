/*
 * Maps State values to view decisions, whether to resize and whether to hide the web view, and
 * holds one static State shared process-wide.
 */
namespace ValsaNix.Views.Report
{
    public static class ReportStatesExtension
    {
        public static State State { get; set; }

        public static bool ShouldResize(this State state)
        {
            // Resizing returns true here and in ShouldHideWebView, so a view that is resizing is
            // also hidden.
            switch (state)
            {
                case State.Displaying:
                case State.Resizing:
                    return true;

                default:
                    return false;
            }
            
        }

        public static bool ShouldHideWebView(this State state)
        {
            switch (state)
            {
                case State.Loading:
                case State.Resizing:
                case State.None:
                    return true;

                default:
                    return false;
            }
        }

    }
}
