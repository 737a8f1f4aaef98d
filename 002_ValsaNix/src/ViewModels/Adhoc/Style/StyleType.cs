/*
 * Style keys and value kinds for ad hoc cells. Each Description attribute carries the string name
 * tied to its member, such as "background" for BackgroundColor.
 */
using System.ComponentModel;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public enum StyleType
    {
        [Description("background")]
        BackgroundColor,

        [Description("foreground")]
        Color,
    }

    public enum ValuesType
    {
        [Description("CurrencyValues")]
        Currency,

        [Description("ValueColor")]
        Color,

        [Description("ValueBackgroundColor")]
        BackgroundColor
    }
}
