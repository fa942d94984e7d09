using System;
using Newtonsoft.Json;

namespace Telvonex.BodyWorn.Swift.SwiftCore
{
    /// <summary>
    /// Reads an enum by name (any case) and a name it does not know as the enum's first value
    /// (Unknown), so that the handler decides about types it does not serve.
    /// </summary>
    internal class KnownEnumConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsEnum;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return Parse(objectType, reader.Value?.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public static object Parse(Type enumType, string name)
        {
            foreach (var value in Enum.GetNames(enumType))
            {
                if (string.Equals(value, name, StringComparison.OrdinalIgnoreCase))
                {
                    return Enum.Parse(enumType, value);
                }
            }
            return Enum.GetValues(enumType).GetValue(0);
        }
    }
}
