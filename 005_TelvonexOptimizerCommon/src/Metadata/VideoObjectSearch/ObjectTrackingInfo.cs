/*
 * Describes how a tracked object moved: the area it occupied, the distance it travelled and its
 * time-ordered bounding boxes. The motion mask is derived from those boxes on first use and is not
 * serialized.
 */
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence.Json;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [System.ComponentModel.Localizable(false)]
    public class ObjectTrackingInfo
    {
        private ImageMask motionMask;

        [JsonConstructor]
        public ObjectTrackingInfo(Rectangle habitat, float travelDistance, Sequence<Rectangle> boundingBoxSequence)
        {
            Habitat = habitat;
            TravelDistance = travelDistance;
            BoundingBoxSequence = boundingBoxSequence;
        }

        [DataMember(Name = "Habitat")]
        public Rectangle Habitat { get; }

        [DataMember(Name = "Distance")]
        [JsonConverter(typeof(FloatConverter), 3)]
        public float TravelDistance { get; }

        [DataMember(Name = "BoundingBoxes")]
        public Sequence<Rectangle> BoundingBoxSequence { get; }

        public ImageMask MotionMask
        {
            get
            {
                // The mask is built once, on first read, by marking the grid cell under each
                // bounding box's centre. Later reads return the same cached instance.
                if (motionMask == null)
                {
                    motionMask = ImageMask.Create();
                    foreach (var boundingBox in BoundingBoxSequence.GetEnumerable())
                    {
                        motionMask.AddPoint(boundingBox.CenterOfGravity);
                    }
                }
                return motionMask;
            }
        }
    }
}
