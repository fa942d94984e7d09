/*
 * Data contract record of a device's storage card: its type text and a days-remaining figure that
 * may be null, both fixed at construction.
 */
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData.Data
{
    [DataContract]
    public class SdCardInfo
    {
        public SdCardInfo(string cardType, double? daysRemaining)
        { 
            CardType = cardType;
            DaysRemaining = daysRemaining;
        }

        [DataMember]
        public string CardType { get; private set; }
        [DataMember]
        public double? DaysRemaining  { get; private set; }
    }
}
