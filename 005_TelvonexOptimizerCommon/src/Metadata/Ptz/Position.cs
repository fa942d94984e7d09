/*
 * XML mapping for a PTZ position: a pan-tilt pair and a zoom value.
 */
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Ptz
{
    public class Position
    {
        public Vector2D PanTilt { get; set; }

        public Vector1D Zoom { get; set; }
    }
}
