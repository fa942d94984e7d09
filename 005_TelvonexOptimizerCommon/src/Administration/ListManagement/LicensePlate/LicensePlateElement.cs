using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Administration.ListManagement.LicensePlate
{
    /// <summary>
    /// An element of a license plate list.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CameraAssistantExtension.ListManagement")]
    public class LicensePlateElement : ListElement
    {
        public override Version CurrentVersion => new Version(1, 0);
    }
}
