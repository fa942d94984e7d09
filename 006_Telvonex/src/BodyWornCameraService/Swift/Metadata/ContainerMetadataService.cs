/*
 * Builds a metadata transfer file for a recording trigger. The trigger's properties become one
 * serialized metadata entry at the trigger time, and when a trigger location is given, a second
 * entry with its coordinates follows. Each entry is made by serializing a MetadataStream through
 * MetadataService and keeping its first line. The entries are then written to the target file with
 * a millisecond offset from the first entry. The time of the last entry is returned as the minimum
 * stop time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.OptimizerCommon.Metadata;
using Telvonex.OptimizerCommon.Metadata.Extensions;

namespace Telvonex.BodyWornCameraService.Swift.Metadata
{
    public class ContainerMetadataService : IContainerMetadataService
    {
        public void CreateData(string filename, PropertyCollection propertyCollection, out DateTime minStopTime)
        {
            propertyCollection.TryGetText(Telvonex.BodyWornCamera.KnownProperties.PropNameTriggerOnLocation, out var triggerLocation);
            propertyCollection.TryGetDateTimeUtc(Telvonex.BodyWornCamera.KnownProperties.PropNameTriggerOnTime, out var triggerTime);

            var metadataStreams = new List<KeyValuePair<DateTime, string>>();

            // The properties entry is always added first, so it defines offset zero.
            metadataStreams.Add(new KeyValuePair<DateTime, string>(triggerTime, CreatePropertiesMetadata(propertyCollection)));
            if (triggerLocation != string.Empty)
            {
                // Location information trigger time + 1 ms
                var locationInfo = TriggerLocationParser.Parse(triggerLocation);
                // Placed 1 ms after the trigger so that the location entry gets its own offset,
                // after the properties entry.
                metadataStreams.Add(new KeyValuePair<DateTime, string>(triggerTime.AddMilliseconds(1), CreateLocationMetadata(locationInfo)));
            }

            // calculate offset
            var startTime = metadataStreams.First().Key;
            // FileMode.Create replaces any existing file at this path.
            using (var stream = System.IO.File.Open(filename, System.IO.FileMode.Create))
            {
                Telvonex.BodyWornCamera.Recording.IMetadataTransferFileService transferFileService = new Telvonex.BodyWornCamera.Recording.MetadataTransferFileService();
                foreach (var metadataStream in metadataStreams)
                {
                    // Offsets are relative to the first entry: with a location the entries get 0
                    // and 1 ms, and without one only 0.
                    var offset = metadataStream.Key - startTime;
                    transferFileService.WriteData(stream, new Telvonex.BodyWornCamera.Recording.MetadataTransferData((int) offset.TotalMilliseconds, metadataStream.Value));
                }
            }

            // Equals the trigger time, or the trigger time plus 1 ms when a location entry was
            // added.
            minStopTime = metadataStreams.Last().Key;
        }

        private string CreatePropertiesMetadata(PropertyCollection propertyCollection)
        {
            List<Telvonex.OptimizerCommon.Metadata.Extensions.Property> properties = new List<Telvonex.OptimizerCommon.Metadata.Extensions.Property>();
            foreach (Telvonex.BodyWornCamera.Recording.Property bwcProperty in propertyCollection.Properties)
            {
                // Each value is stored as its ToString text under the property's name.
                properties.Add(new Telvonex.OptimizerCommon.Metadata.Extensions.Property() { Name = bwcProperty.Name, Value = bwcProperty.Value.ToString() });
            }

            var data = new MetadataStream
            {
                Extensions = new List<Extension>
                {
                    new Extension()
                    {
                        MineNo = new MineNoExtension()
                        {
                            Properties = properties
                        }
                    }
                }
            };

            IMetadataService metadataService = new MetadataService();
            using (var stream = new System.IO.MemoryStream())
            {
                metadataService.Write(stream, data);

                // Rewinds after writing so that the reader starts at the beginning of the
                // serialized data rather than at its end.
                stream.Position = 0;

                // Only the first line of the serialized output is returned.
                return new System.IO.StreamReader(stream).ReadLine();
            }
        }

        private string CreateLocationMetadata(SwiftLocationData locationData)
        {
            var data = new MetadataStream
            {
                Extensions = new List<Extension>
                {
                    new Extension()
                    {
                        // Only latitude and longitude are written here; the accuracy and time of
                        // the location are not.
                        NavigationalData = new Telvonex.OptimizerCommon.Metadata.Extensions.NavigationalData
                        {
                            Longitude = locationData.Longitude,
                            Latitude = locationData.Latitude,
                        }
                    }
                }
            };

            IMetadataService metadataService = new MetadataService();
            using (var stream = new System.IO.MemoryStream())
            {
                metadataService.Write(stream, data);

                stream.Position = 0;

                return new System.IO.StreamReader(stream).ReadLine();
            }
        }
    }
}
