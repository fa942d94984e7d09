/*
 * Axis-aligned box in image coordinates, serialized with one-letter names. It supplies width,
 * height, a centre point, a containment test and inflation. The constructor orders each pair of
 * edges, so width and height are never negative for a box built through it.
 */
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence.Json;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [System.ComponentModel.Localizable(false)]
    public class Rectangle
    {
        private Point centerOfGravity;

        /// <summary>
        /// Leaves all four edges at zero.
        /// </summary>
        public Rectangle()
        {
        }

        [JsonConstructor]
        public Rectangle(float left, float top, float right, float bottom)
        {
            // Reversed edges are swapped: (0.6, 0.2, 0.4, 0.1) becomes Left 0.4, Top 0.1, Right
            // 0.6, Bottom 0.2.
            if (left > right)
            {
                Left = right;
                Right = left;
            }
            else
            {
                Left = left;
                Right = right;
            }
            if (top > bottom)
            {
                Top = bottom;
                Bottom = top;
            }
            else
            {
                Top = top;
                Bottom = bottom;
            }
        }

        [DataMember(Name = "L")]
        [JsonConverter(typeof(FloatConverter), 3)]
        public float Left { get; set; }

        [DataMember(Name = "T")]
        [JsonConverter(typeof(FloatConverter), 3)]
        public float Top { get; set; }

        [DataMember(Name = "R")]
        [JsonConverter(typeof(FloatConverter), 3)]
        public float Right { get; set; }

        [DataMember(Name = "B")]
        [JsonConverter(typeof(FloatConverter), 3)]
        public float Bottom { get; set; }

        public float Width => Right - Left;

        public float Height => Bottom - Top;

        public Point CenterOfGravity
        {
            // The centre is computed from the edges on first read and reused on later reads.
            get { return centerOfGravity ?? (centerOfGravity = new Point(Left + Width / 2, Top + Height / 2)); }
        }

        public bool IsPointInside(Point point)
        {
            // Points exactly on an edge count as inside, since only values strictly beyond an edge
            // are rejected.
            if (point.X < Left || point.X > Right)
            {
                return false;
            }
            if (point.Y < Top || point.Y > Bottom)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return string.Format("Left: {0:0.000}, Top: {1:0.000}, Width: {2:0.000}, Height: {3:0.000}", Left, Top,
                Width, Height);
        }

        public Rectangle Inflate(float value)
        {
            // Each side grows by value, so 0.1 on (0.2, 0.2, 0.4, 0.4) gives (0.1, 0.1, 0.5, 0.5).
            // A negative value shrinks the box, and the constructor reorders edges that cross.
            return new Rectangle(Left - value, Top - value, Right + value, Bottom + value);
        }
    }
}
