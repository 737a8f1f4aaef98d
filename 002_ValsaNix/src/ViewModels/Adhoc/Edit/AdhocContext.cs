/*
 * Enumerations for ad hoc editing: create versus edit context, database or cube detail, filter or
 * column/row dimension sets, and load state. Description attributes attach a string to several
 * members.
 */
using System.ComponentModel;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    public enum AdhocContext
    {
        [Description("Add")]
        Create,

        [Description("Edit")]
        Edit
    }

    public enum DetailType
    {
        Database,
        Cube
    }

    public enum DimensionsetType
    {
        [Description("FILTER")]
        Filter,

        [Description("COLROW")]
        ColRow,
    }

    public enum State
    {
        Finished,
        Loading,
        Failed
    }
}
