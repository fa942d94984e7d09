using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Telvonex.BodyWornCamera.Recording
{
    /// <summary>
    /// Reads and writes metadata frames as records in one stream: each record is the offset in
    /// milliseconds followed by the length-prefixed UTF-8 XML.
    /// </summary>
    public class MetadataTransferFileService : IMetadataTransferFileService
    {
        public List<MetadataTransferData> ReadData(Stream stream)
        {
            var result = new List<MetadataTransferData>();
            using (var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true))
            {
                while (stream.Position < stream.Length)
                {
                    var offsetMS = reader.ReadInt32();
                    var metadata = reader.ReadString();
                    result.Add(new MetadataTransferData(offsetMS, metadata));
                }
            }

            return result;
        }

        public void WriteData(Stream stream, MetadataTransferData metadataTransferData)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                writer.Write(metadataTransferData.OffsetMS);
                writer.Write(metadataTransferData.Metadata ?? string.Empty);
            }
        }
    }
}
