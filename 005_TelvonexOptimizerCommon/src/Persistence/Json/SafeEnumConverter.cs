/*
 * Json.NET converter for SafeEnum<T>. It writes the Text property, and it reads either an integer
 * or any other token taken as text.
 */
using System;
using Newtonsoft.Json;
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.OptimizerCommon.Persistence.Json
{
    /// <summary>
    /// Writes a <see cref="SafeEnum{T}"/> as its text and reads any text back, known or not.
    /// </summary>
    public class SafeEnumConverter<T> : JsonConverter
        where T : struct, Enum
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(SafeEnum<T>);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // An integer token becomes the T with that numeric value, even one no member names: 2
            // gives the member whose value is 2, or an unnamed value. Every other token is passed
            // on as a string.
            return reader.TokenType == JsonToken.Integer
                ? new SafeEnum<T>((T)Enum.ToObject(typeof(T), Convert.ToInt64(reader.Value)))
                : new SafeEnum<T>(Convert.ToString(reader.Value));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null wrapper is written as a JSON null.
            writer.WriteValue(((SafeEnum<T>)value)?.Text);
        }
    }
}
