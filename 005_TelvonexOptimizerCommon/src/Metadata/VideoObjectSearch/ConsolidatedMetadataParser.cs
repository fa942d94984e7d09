/*
 * Turns each track of an AnalyticsObjectDescription into one VideoObject for a given device. For
 * each track it takes the highest-scoring class to set the object type and colors, summarises the
 * minimum and maximum speed, and walks the observations to build the position sequence, the span
 * of box centers, the path length and the time of the largest box. The out flags gather, over all
 * tracks, which kinds of attributes the class data supplied. Thumbnails are left null here.
 */
using Telvonex.OptimizerCommon.Metadata.Analytics.Consolidated;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [Localizable(false)]
    internal class ConsolidatedMetadataParser
    {
        public ConsolidatedMetadataParser()
        {
        }

        /// <summary>
        /// objectAttribute starts as None and the helpers OR flags into it through ref, so it
        /// reports the union over all tracks.
        /// </summary>
        public IEnumerable<VideoObject> Parse(AnalyticsObjectDescription analyticsObjectDescription, Item device, out ObjectAttribute objectAttribute)
        {
            List<VideoObject> videoObjects = new List<VideoObject>();

            objectAttribute = ObjectAttribute.None;

            foreach (Track objectDescription in analyticsObjectDescription.Tracks)
            {
                SourceObjectId sourceId = new SourceObjectId(
                    new DeviceId(device),
                    HashUtil.GetHashedInt(objectDescription.Id, true),
                    "AnalyticsObjectDescription");

                // Picks the class entry with the highest score; null when there are no classes,
                // which leads to Unknown type and no colors.
                Class objectClassDescription = objectDescription?.Classes?.Entries.OrderByDescending(c => c.Score).FirstOrDefault();

                List<ColorDescriptor> colorDescriptions = GetColorDescriptions(objectClassDescription, ref objectAttribute);
                ObjectClassType objectClassType = GetObjectClassTypeFromString(objectClassDescription, ref objectAttribute);

                // Keeps only the speeds that are present, so Measurement gets one or two values;
                // example: min 2 and max 6 give average 4, min 2, max 6.
                var speeds = new List<double?>
                {
                    objectDescription.MinimumSpeed,
                    objectDescription.MaximumSpeed
                }.Where(s => s.HasValue);
                List<double> speedDoubles = speeds.Select(s => s.Value).ToList();
                // Null when neither speed exists, which avoids the exception Measurement throws on
                // an empty list.
                AbsoluteMovement speed = speedDoubles.Any() ? new AbsoluteMovement(new Measurement(speedDoubles)) : null;

                ObjectTrackingInfo trackingInfo = null;
                // Holds the largest box area seen so far; starting at 0 means only a positive area
                // can set upDateTime.
                float topLeftX = 0;
                // Stays default when no observation qualifies below.
                DateTime upDateTime = default;

                // A track without observations gets null tracking info and a default upDateTime.
                bool hasObservations = objectDescription.Observations.Entries.Any();
                if (hasObservations)
                {
                    const float fOffset = 0.0f;
                    // Path length, summed between consecutive box centers.
                    float dist = fOffset;
                    Point p = null;
                    // Seeds the span as a zero-size rectangle at the first box's center.
                    Rectangle boundingBox = VideoObjectHelper.CreateRectangle(objectDescription.Observations.Entries.First().BoundingBox);

                    // To keep the VideoObject.PositionInView on screen
                    Rectangle maxBoundingBox = new Rectangle()
                    {
                        Left = boundingBox.CenterOfGravity.X,
                        Right = boundingBox.CenterOfGravity.X,
                        Top = boundingBox.CenterOfGravity.Y,
                        Bottom = boundingBox.CenterOfGravity.Y
                    };

                    Sequence<Rectangle> expandedPosition = new Sequence<Rectangle>(objectDescription.StartTimeUtc);
                    foreach (Observation boundingBoxes in objectDescription.Observations.Entries)
                    {
                        Rectangle newBoundingBox = VideoObjectHelper.CreateRectangle(boundingBoxes.BoundingBox);
                        // Positions are added in the order the observations appear.
                        expandedPosition.Add(boundingBoxes.TimestampUtc, newBoundingBox);

                        // expand the bounding box
                        if (newBoundingBox.CenterOfGravity.X < maxBoundingBox.Left)
                        {
                            // The span covers box centers, not box edges; example: centers (0.2,
                            // 0.5) and (0.6, 0.3) give Left 0.2, Right 0.6, Top 0.3, Bottom 0.5.
                            maxBoundingBox.Left = newBoundingBox.CenterOfGravity.X;
                        }

                        if (newBoundingBox.CenterOfGravity.Y < maxBoundingBox.Top)
                        {
                            maxBoundingBox.Top = newBoundingBox.CenterOfGravity.Y;
                        }

                        if (newBoundingBox.CenterOfGravity.X > maxBoundingBox.Right)
                        {
                            maxBoundingBox.Right = newBoundingBox.CenterOfGravity.X;
                        }

                        if (newBoundingBox.CenterOfGravity.Y > maxBoundingBox.Bottom)
                        {
                            maxBoundingBox.Bottom = newBoundingBox.CenterOfGravity.Y;
                        }

                        if (p != null)
                        {
                            // The first observation adds nothing, so n observations add n−1
                            // distances.
                            dist += VideoObjectHelper.CalculateDistance(p, newBoundingBox.CenterOfGravity);
                        }

                        p = newBoundingBox.CenterOfGravity;

                        if (boundingBoxes.TimestampUtc < objectDescription.EndTimeUtc.AddSeconds(-1)) // don't consider "end of video" snapshots
                        {
                            // Only a strictly larger area wins, so among equal areas the earliest
                            // is kept; with end time T, only timestamps before T minus one second
                            // count.
                            float size = newBoundingBox.Width * newBoundingBox.Height;
                            if (size > topLeftX)
                            {
                                topLeftX = size;
                                upDateTime = boundingBoxes.TimestampUtc;
                            }
                        }
                    }

                    // Combines the center span, the path length and the position sequence.
                    trackingInfo = new ObjectTrackingInfo(maxBoundingBox, dist, expandedPosition);
                }

                videoObjects.Add(new VideoObject(
                     sourceId,
                     null, // thumbnail will be downloaded in a later step
                     null,
                     objectDescription.StartTimeUtc,
                     objectDescription.EndTimeUtc,
                     upDateTime,
                     new SafeEnum<ObjectClassType>(objectClassType),
                     trackingInfo,
                     colorDescriptions,
                     speed,
                     null
                    ));
            }

            return videoObjects;
        }

        /// <summary>
        /// Maps the class name case-sensitively: main types set ObjectType, vehicle kinds set
        /// VehicleType, and any other or null name gives Unknown.
        /// </summary>
        private ObjectClassType GetObjectClassTypeFromString(Class classDescription, ref ObjectAttribute objectAttribute)
        {
            switch (classDescription?.Type)
            {
                case "Human":
                    objectAttribute |= ObjectAttribute.ObjectType;
                    return ObjectClassType.Human;
                case "Face":
                    objectAttribute |= ObjectAttribute.ObjectType;
                    return ObjectClassType.Face;
                case "Vehicle":
                    objectAttribute |= ObjectAttribute.ObjectType;
                    return ObjectClassType.Vehicle;
                case "LicensePlate":
                    objectAttribute |= ObjectAttribute.ObjectType;
                    return ObjectClassType.LicensePlate;
                case "Bike":
                    objectAttribute |= ObjectAttribute.VehicleType;
                    return ObjectClassType.Bike;
                case "Bus":
                    objectAttribute |= ObjectAttribute.VehicleType;
                    return ObjectClassType.Bus;
                case "Car":
                    objectAttribute |= ObjectAttribute.VehicleType;
                    return ObjectClassType.Car;
                case "Truck":
                    objectAttribute |= ObjectAttribute.VehicleType;
                    return ObjectClassType.Truck;
                default:
                    // ORing None leaves the flags unchanged.
                    objectAttribute |= ObjectAttribute.None;
                    return ObjectClassType.Unknown;
            }
        }

        /// <summary>
        /// Colors takes precedence: when present, clothing colors are ignored; otherwise up to two
        /// descriptors are added, upper first, then lower. A flag is set even when the list has no
        /// entries, in which case the color comes out Unknown.
        /// </summary>
        private List<ColorDescriptor> GetColorDescriptions(Class classDescription, ref ObjectAttribute objectAttribute)
        {
            var description = new List<ColorDescriptor>();

            if (classDescription?.Colors != null)
            { 
                objectAttribute |= ObjectAttribute.Color;
                description.Add(new ColorDescriptor(new SafeEnum<KnownColor>(
                    GetKnownColor(classDescription.Colors?.Entries?.OrderByDescending(c => c.Score)?.FirstOrDefault()?.Name)
                )));
            }
            else
            { 
                if (classDescription?.UpperClothingColors != null)
                {
                    objectAttribute |= ObjectAttribute.ClothingColor; 
                    description.Add(new ColorDescriptor(new SafeEnum<KnownColor>(
                            GetKnownColor(classDescription.UpperClothingColors?.Entries?.OrderByDescending(c => c.Score)?.FirstOrDefault()?.Name)
                    )));
                }

                if (classDescription?.LowerClothingColors != null)
                {
                    objectAttribute |= ObjectAttribute.ClothingColor; 
                    description.Add(new ColorDescriptor(new SafeEnum<KnownColor>(
                            GetKnownColor(classDescription.LowerClothingColors?.Entries?.OrderByDescending(c => c.Score)?.FirstOrDefault()?.Name)
                    )));
                }
            }

            return description;
        }

        /// <summary>
        /// Exact, case-sensitive names; null or any other name gives Unknown.
        /// </summary>
        private KnownColor GetKnownColor(string name)
        {
            switch (name)
            {
                case "Black":
                    return KnownColor.Black;
                case "White":
                    return KnownColor.White;
                case "Red":
                    return KnownColor.Red;
                case "Blue":
                    return KnownColor.Blue;
                case "Green":
                    return KnownColor.Green;
                case "Yellow":
                    return KnownColor.Yellow;
                case "Beige":
                    return KnownColor.Beige;
                case "Gray":
                    return KnownColor.Gray;
                default:
                    return KnownColor.Unknown;
            }
        }
    }
}
