using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// An enum value exchanged with peers that may know more values than this version: a text this
    /// version doesn't know reads as the enum's default value and is kept, so that it is written back
    /// unchanged.
    /// </summary>
    public class SafeEnum<T>
        where T : struct, Enum
    {
        private static readonly Dictionary<string, T> ByText = Enum.GetValues(typeof(T)).Cast<T>()
            .GroupBy(TextOf).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        public SafeEnum(T value)
        {
            Value = value;
            Text = Format(value);
        }

        /// <param name="text">Member text(s), several separated by commas for a flags enum.</param>
        public SafeEnum(string text)
        {
            Text = text;
            var parts = (text ?? string.Empty).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
            if (parts.Count > 0 && parts.All(ByText.ContainsKey))
            {
                Value = (T)Enum.ToObject(typeof(T), parts.Aggregate(0L, (v, p) => v | Convert.ToInt64(ByText[p])));
            }
        }

        public T Value { get; }

        /// <summary>The text as received (or written), known or not.</summary>
        public string Text { get; }

        public bool IsKnown => Text == Format(Value);

        public static implicit operator T(SafeEnum<T> safeEnum) => safeEnum == null ? default : safeEnum.Value;

        public static implicit operator SafeEnum<T>(T value) => new SafeEnum<T>(value);

        public static SafeEnum<T> operator |(SafeEnum<T> a, SafeEnum<T> b) =>
            new SafeEnum<T>((T)Enum.ToObject(typeof(T), Convert.ToInt64((T)a) | Convert.ToInt64((T)b)));

        public override bool Equals(object obj) => obj is SafeEnum<T> other && other.Value.Equals(Value) && other.Text == Text;

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Text;

        private static string TextOf(T value)
        {
            var member = typeof(T).GetField(value.ToString())?.GetCustomAttribute<EnumMemberAttribute>();
            return member?.Value ?? value.ToString();
        }

        private static string Format(T value)
        {
            if (ByText.Values.Contains(value) || typeof(T).GetCustomAttribute<FlagsAttribute>() == null)
            {
                return TextOf(value);
            }

            var bits = Convert.ToInt64(value);
            return string.Join(", ", ByText.Values.Distinct().Where(v => Convert.ToInt64(v) != 0 && (bits & Convert.ToInt64(v)) == Convert.ToInt64(v)).Select(TextOf));
        }
    }
}
