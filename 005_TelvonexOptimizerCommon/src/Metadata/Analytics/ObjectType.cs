// ReSharper disable CheckNamespace
namespace Telvonex.OptimizerCommon.Metadata.Analytics
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Types of objects that can be detected
    /// </summary>
    public enum ObjectType
    {
        Unknown,

        None,

        /// <summary>
        /// Animal
        /// </summary>
        Animal,

        /// <summary>
        /// Human face
        /// </summary>
        HumanFace,

        /// <summary>
        /// Human
        /// </summary>
        Human,

        /// <summary>
        /// Bicycle
        /// </summary>
        Bicycle,

        /// <summary>
        /// Vehicle
        /// </summary>
        Vehicle,

        /// <summary>
        /// License plate
        /// </summary>
        LicensePlate,

        Bike
    }
}
