/*
 * Converts a metadata stream between XML and the model classes with XmlSerializer. Read parses
 * with DTDs prohibited and no external resolver; Write emits unindented XML with the ONVIF schema
 * namespace bound to the tt prefix.
 */
namespace Telvonex.OptimizerCommon.Metadata
{
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    public class MetadataService : IMetadataService
    {
        public MetadataStream Read(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MetadataStream));
            // With DTDs prohibited, a document containing a DOCTYPE throws instead of having
            // entities expanded.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader xmlReader = XmlReader.Create(stream, readerSettings))
            {
                return (MetadataStream)serializer.Deserialize(xmlReader);
            }
        }

        [global::System.ComponentModel.Localizable(false)]
        public void Write(Stream stream, MetadataStream metadataStream)
        {
            var xmlSerializerNamespaces = new XmlSerializerNamespaces();
            xmlSerializerNamespaces.Add("tt", "http://www.onvif.org/ver10/schema");
            XmlSerializer serializer = new XmlSerializer(typeof(MetadataStream), string.Empty);
            // Disposing the writer flushes it, while the caller keeps ownership of the stream and
            // must close it.
            using (XmlWriter xmlWriter = XmlWriter.Create(stream, new XmlWriterSettings() { Indent = false }))
            {
                serializer.Serialize(xmlWriter, metadataStream, xmlSerializerNamespaces);
            }
        }
    }
}
