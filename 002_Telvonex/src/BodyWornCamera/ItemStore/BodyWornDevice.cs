/*
 * Records a device's name and whether it is enabled, as a data contract with a fixed namespace.
 * Values change only through the constructor or deserialization.
 */
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.ItemStore
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Telvonex.BodyWornCameraService.Swift")]
    public class BodyWornDevice
    {
        public BodyWornDevice(string name, bool isEnabled)
        {
            Name = name;
            IsEnabled = isEnabled;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public bool IsEnabled { get; private set; }
    }
}
