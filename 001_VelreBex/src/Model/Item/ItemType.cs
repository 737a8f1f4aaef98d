/*
 * Kinds of item, each serialized through EnumMember as the lowercase string shown rather than as
 * its name or number.
 */
using System.Runtime.Serialization;

namespace VelreBex.Model.Item
{
    public enum ItemType
    {
        /// <summary>
        /// Declaration order sets the underlying values starting at zero, so inserting a member
        /// shifts every numeric value stored after it.
        /// </summary>
        [EnumMember(Value = "report")]
        Report,

        [EnumMember(Value = "adhocreport")]
        AdhocReport,

        [EnumMember(Value = "document")]
        Document,

        [EnumMember(Value = "group")]
        Group,

        [EnumMember(Value = "frameset")]
        Frameset,

        [EnumMember(Value = "storedviews")]
        StoredViews,

        /// <summary>
        /// A link to another item.
        /// </summary>
        [EnumMember(Value = "alias")]
        Alias,
    }
}
