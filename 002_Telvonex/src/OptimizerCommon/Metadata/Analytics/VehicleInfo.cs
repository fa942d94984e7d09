namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    /// <summary>
    /// Info about a detected vehicle
    /// </summary>
    public class VehicleInfo
    {
        /// <summary>
        /// Type of vehicle. Example: bus, car or bicycle 
        /// </summary>
        public StringLikelihood<VehicleType> Type { get; set; }
    }
}
