/*
 * Subclasses the Xamarin.Forms Picker without adding any behavior.
 */
using Xamarin.Forms;

namespace ValsaNix.Views.Report.Controls
{
    public class ReportPicker : Picker
    {
        public ReportPicker() : base()
        {
        }
    }
}
