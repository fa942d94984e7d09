/*
 * Holds the status reported for one FQID; IsDisabled becomes true when the FQID was missing from
 * the received states.
 */
using Telvonex.OptimizerCommon.Util.DeviceState;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

// ReSharper disable once CheckNamespace
namespace Telvonex.OptimizerCommon.Util.DeviceState
{
    public class FqidState
    {
        public FQID Fqid { get; set; }
        public DeviceStatus DeviceStatus { get; set; }
        public bool IsDisabled { get; set; }
    }
}
