// ReSharper disable CheckNamespace
namespace Telvonex.OptimizerCommon.Metadata.Analytics
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Types of vehicles 
    /// </summary>
    public enum VehicleType
    {
        /// <summary>
        /// Vehicle is unkown
        /// </summary>
        Unknown,

        /// <summary>
        /// Vehicle is a bus
        /// </summary>
        Bus,

        /// <summary>
        /// Vehicle is a car
        /// </summary>
        Car,

        /// <summary>
        /// Vehicle is a truck
        /// </summary>
        Truck,

        /// <summary>
        /// Vehicle is a bicycle
        /// </summary>
        Bicycle,

        /// <summary>
        /// Vehicle is a motorcycle
        /// </summary>
        Motorcycle,

        /// <summary>
        /// Vehicle is a bike
        /// </summary>
        Bike
    }
}
