/*
 * Reads a list of metadata transfer records from a stream and writes a single record to a stream.
 */
using System.Collections.Generic;
using System.IO;

namespace Telvonex.BodyWornCamera.Recording
{
    public interface IMetadataTransferFileService
    {
        List<MetadataTransferData> ReadData(Stream stream);

        void WriteData(Stream stream, MetadataTransferData metadataTransferData);
    }
}
