/*
 * XML mapping for pan-tilt and zoom movement states, both optional.
 */
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Ptz
{
    public class PTZMoveStatus
    {
        public MoveStatus? PanTilt { get; set; }

        public MoveStatus? Zoom { get; set; }
    }
}
