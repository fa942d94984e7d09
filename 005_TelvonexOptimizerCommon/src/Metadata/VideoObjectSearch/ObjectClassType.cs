/*
 * Object classes for video object search. No member has an explicit value, so each takes its
 * position: Unknown is 0, Car is 5 and LicensePlate is 10. Inserting a member therefore renumbers
 * every member after it.
 */
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    public enum ObjectClassType
    {
        [EnumMember(Value = "Unknown")]
        Unknown,

        [EnumMember(Value = "Human")]
        Human,

        [EnumMember(Value = "Vehicle")]
        Vehicle,

        [EnumMember(Value = "Bike")]
        Bike,

        [EnumMember(Value = "Bus")]
        Bus,

        [EnumMember(Value = "Car")]
        Car,

        [EnumMember(Value = "Truck")]
        Truck,

        [EnumMember(Value = "Other")]
        Other,

        [EnumMember(Value = "Animal")]
        Animal,

        [EnumMember(Value = "Face")]
        Face,

        [EnumMember(Value = "LicensePlate")]
        LicensePlate
    }
}
