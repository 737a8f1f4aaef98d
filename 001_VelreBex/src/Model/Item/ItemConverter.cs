/*
 * Turns each JSON object of the item tree into its concrete item class. ReadJson loads the object
 * and reads its item type field, ignoring case. Create maps that name to a new instance, and
 * ReadJson then fills the instance from the same JSON.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// Reads an item of the tree as the class its "ItemType" names (EnumMember name or member name);
    /// an unknown name throws <see cref="UnsupportedTypeException"/>. Writing is left to the default.
    /// </summary>
    public class ItemConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(Base).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Loading the whole object first lets the type field be read before anything is
            // filled, wherever that field stands among the properties.
            var json = JObject.Load(reader);
            var typeName = json.GetValue(nameof(Base.ItemType), StringComparison.OrdinalIgnoreCase)?.ToString();
            // An object with no type field is built as the requested type when that type is
            // concrete, e.g. Group; otherwise the name goes to Create.
            var item = typeName == null && !objectType.IsAbstract
                ? (Base)Activator.CreateInstance(objectType)
                : Create(typeName);
            // Populate fills the instance already made here instead of deserializing it anew.
            serializer.Populate(json.CreateReader(), item);
            return item;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        private static Base Create(string typeName)
        {
            // A name matches a member by its EnumMember value or by its own name, both ignoring
            // case, so "adhocreport" and "AdhocReport" find the same member.
            var member = typeof(ItemType).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(field =>
                string.Equals(field.GetCustomAttribute<EnumMemberAttribute>()?.Value, typeName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(field.Name, typeName, StringComparison.OrdinalIgnoreCase));
            switch ((ItemType?)member?.GetValue(null))
            {
                case ItemType.Report:
                // A frameset has no class of its own and is read as a Report.
                case ItemType.Frameset:
                    return new Report();
                case ItemType.AdhocReport:
                    return new AdhocReport();
                case ItemType.Document:
                    return new Document();
                case ItemType.Group:
                    return new Group();
                case ItemType.StoredViews:
                    return new StoredView();
                default:
                    // This is reached both by names that match no member and by members with no
                    // case above.
                    throw new UnsupportedTypeException(typeName);
            }
        }
    }
}
