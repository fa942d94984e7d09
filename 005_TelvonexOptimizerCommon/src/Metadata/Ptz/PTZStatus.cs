/*
 * XML mapping for a PTZ status: UTC time, position and movement state.
 */
using System;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Ptz
{
    public class PTZStatus
    {
        public DateTime UtcTime { get; set; }
        public Position Position { get; set; }
        public PTZMoveStatus MoveStatus { get; set; }
    }
}
