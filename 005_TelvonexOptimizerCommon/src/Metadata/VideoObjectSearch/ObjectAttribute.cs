/*
 * A flag set of object attributes. Each value is a power of two, so attributes can be combined:
 * Color | ClothingColor is 4 + 8 = 12, and None is 0.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [Flags]
    public enum ObjectAttribute
    {
        [EnumMember(Value = "None")]
        None = 0,

        [EnumMember(Value = "ObjectType")]
        ObjectType = 1,

        [EnumMember(Value = "VehicleType")]
        VehicleType = 2,

        [EnumMember(Value = "Color")]
        Color = 4,

        [EnumMember(Value = "ClothingColor")]
        ClothingColor = 8,
    }
}
