/*
 * Reads JSON strings into enum T by matching EnumMember attribute values, and falls back to a
 * fixed default for anything else. It writes values back as their EnumMember value, or as the
 * member name when the member has none.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing
{
	public class DefaultableStringEnumConverter<T> : JsonConverter
		where T : struct, Enum
	{
		private readonly T defaultValue;

		public DefaultableStringEnumConverter(T defaultValue)
		{
			this.defaultValue = defaultValue;
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(T);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.String)
			{
				var enumString = reader.Value.ToString();

				foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					var attribute = field.GetCustomAttribute<EnumMemberAttribute>();
					// The match is exact and case-sensitive against attribute values only. A
					// member without EnumMember can never be matched, even by its own name.
					if (attribute != null && attribute.Value == enumString)
					{
						return field.GetValue(null);
					}
				}
			}

			// Null, numeric or unmatched strings all return the default instead of throwing, so an
			// unexpected value still deserializes.
			return defaultValue;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var enumValue = (T)value;
			// For a value that is not a named member, ToString gives a number, GetField returns
			// null, and that number is written as a string.
			FieldInfo fieldInfo = typeof(T).GetField(enumValue.ToString());
			var attribute = fieldInfo?.GetCustomAttribute<EnumMemberAttribute>();
			writer.WriteValue(attribute?.Value ?? enumValue.ToString());
		}
	}
}
