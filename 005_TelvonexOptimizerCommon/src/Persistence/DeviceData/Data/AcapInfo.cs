/*
 * Data contract record of an application package on a device: its number, name and running flag,
 * set once in the constructor and serialized through the private setters.
 */
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData.Data
{
    [DataContract]
    public class AcapInfo
    {
        public AcapInfo(string acapNumber, string acapName, bool isRunning)
        {
            AcapNumber = acapNumber;
            Name = acapName;
            IsRunning = isRunning;
        }

        [DataMember]
        public string AcapNumber { get; private set; }
        [DataMember]
        public string Name { get; private set; }
        [DataMember]
        public bool IsRunning  { get; private set; }
    }
}
