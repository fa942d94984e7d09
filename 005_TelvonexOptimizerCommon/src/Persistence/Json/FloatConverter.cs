/*
 * Json.NET converter for float and nullable float. It reads with the invariant culture and writes
 * the value rounded through decimal.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Persistence.Json
{
    /// <summary>
    /// Writes a float rounded to a number of decimals.
    /// </summary>
    public class FloatConverter : JsonConverter
    {
        private readonly int decimals;

        public FloatConverter(int decimals)
        {
            this.decimals = decimals;
        }

        public override bool CanConvert(Type objectType) => objectType == typeof(float) || objectType == typeof(float?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null reads as null for float? and as 0 for float.
                return objectType == typeof(float?) ? (object)null : 0f;
            }

            return Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Converting to decimal makes the written digits exact. Example: 1.23456f with 2
            // decimals writes 1.23. Math.Round rounds half to even, so 0.125 writes 0.12.
            writer.WriteValue(Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), decimals));
        }
    }
}
