/*
 * Round-trips MetadataStream objects through XML with XmlSerializer. Read deserialises straight
 * from the stream. Write emits unindented XML with the ONVIF namespace bound to the tt prefix.
 */
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata
{
    public class MetadataService : IMetadataService
    {
        public MetadataStream Read(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(MetadataStream));
            return (MetadataStream)serializer.Deserialize(stream);
        }

        [Localizable(false)]
        public void Write(Stream stream, MetadataStream metadataStream)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Registering the prefix makes the serializer qualify elements as tt: rather than
            // inventing its own prefix.
            namespaces.Add("tt", OnvifNamespaces.Tt);
            var serializer = new XmlSerializer(typeof(MetadataStream), string.Empty);
            var settings = new XmlWriterSettings
            {
                Indent = false
            };

            // Disposing the writer flushes buffered XML into the stream. The stream itself stays
            // open for the caller.
            using var writer = XmlWriter.Create(stream, settings);
            serializer.Serialize(writer, metadataStream, namespaces);
        }
    }
}
