/*
 * Lists classification types; XmlSerializer reads and writes each member by its XmlEnum name, or
 * by its member name where none is given.
 */
using System.Xml.Serialization;

// ReSharper disable CheckNamespace
namespace Telvonex.OptimizerCommon.Metadata.Analytics
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Classification types
    /// </summary>
    public enum ClassType
    {
        Unknown,

        None,

        [XmlEnum(Name = "Animal")]
        Animal,

        [XmlEnum(Name = "Face")]
        Face,

        [XmlEnum(Name = "Human")]
        Human,

        /// <summary>
        /// The XML texts "Vehical" and "Vehicle" each parse to their own separate member.
        /// </summary>
        [XmlEnum(Name = "Vehical")]
        Vehical,

        [XmlEnum(Name = "Vehicle")]
        Vehicle,

        [XmlEnum(Name = "Other")]
        Other
    }
}
