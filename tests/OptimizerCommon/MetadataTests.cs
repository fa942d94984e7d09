/*
 * Round-trips a MetadataStream carrying one extension through MetadataService. The stream is
 * written as ONVIF XML, and the XML is checked for the tt:MetadataStream root. Reading the same
 * bytes back must restore the extension's property and navigational values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Telvonex.OptimizerCommon.Metadata;
using Telvonex.OptimizerCommon.Metadata.Extensions;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class MetadataTests
    {
        [Fact]
        public void MetadataStreamWithExtensionsIsWrittenAsOnvifXmlAndReadBack()
        {
            var service = new MetadataService();
            var stream = new MetadataStream
            {
                Extensions = new List<Extension>
                {
                    new Extension
                    {
                        MineNo = new MineNoExtension
                        {
                            Properties = new List<Property> { new Property { Name = "Officer", Value = "4711" } }
                        },
                        NavigationalData = new NavigationalData { Latitude = 55.6, Longitude = 13.0 }
                    }
                }
            };

            var buffer = new MemoryStream();
            service.Write(buffer, stream);
            var xml = Encoding.UTF8.GetString(buffer.ToArray());
            // Read gets a new stream over the written bytes because, after Write, the buffer's
            // position sits at its end.
            var read = service.Read(new MemoryStream(buffer.ToArray()));

            Assert.Contains("<tt:MetadataStream", xml);
            var extension = read.Extensions.Single();
            Assert.Equal("4711", extension.MineNo.Properties.Single(p => p.Name == "Officer").Value);
            // A coordinate survives the XML round trip unchanged.
            Assert.Equal(13.0, extension.NavigationalData.Longitude);
        }
    }
}
