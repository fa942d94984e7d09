using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Administration.ListManagement.LicensePlate
{
    /// <summary>
    /// A list of license plates.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CameraAssistantExtension.ListManagement")]
    public class LicensePlateList : SynchronizableList<LicensePlateElement>
    {
    }
}
