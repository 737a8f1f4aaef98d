using System;
using System.Globalization;
using Newtonsoft.Json;

namespace VelreBex.Helper
{
    /// <summary>
    /// Reads an int the server sends either as a number or as a string (e.g. "2021"); writes it as a string.
    /// </summary>
    public class StringIntConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(int);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(text) ? existingValue : int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
