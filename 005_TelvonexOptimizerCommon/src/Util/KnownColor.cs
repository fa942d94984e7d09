/*
 * Lists the colours object analytics name; every member's EnumMember value equals its own name, so
 * data contract serialization writes and reads exactly these names.
 */
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// Colours that object analytics name.
    /// </summary>
    public enum KnownColor
    {
        /// <summary>
        /// Unknown is first, so it is the zero default value.
        /// </summary>
        [EnumMember(Value = "Unknown")]
        Unknown,

        [EnumMember(Value = "White")]
        White,

        [EnumMember(Value = "Black")]
        Black,

        [EnumMember(Value = "Gray")]
        Gray,

        [EnumMember(Value = "Red")]
        Red,

        [EnumMember(Value = "Blue")]
        Blue,

        [EnumMember(Value = "Green")]
        Green,

        [EnumMember(Value = "Yellow")]
        Yellow,

        [EnumMember(Value = "Beige")]
        Beige
    }
}
