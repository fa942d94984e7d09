using System.IO;

// ReSharper disable CheckNamespace
namespace Telvonex.OptimizerCommon.Metadata
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Service that can read and write XML metadata to a stream
    /// </summary>
    public interface IMetadataService
    {
        /// <summary>
        /// Read metadata from stream
        /// </summary>
        /// <param name="stream">Stream, i.e. byte data, of metadata</param>
        /// <returns>Object representation of metadata</returns>
        MetadataStream Read(Stream stream);

        /// <summary>
        /// Write metadata to a stream
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="metadataStream">Object representation of metadata</param>
        void Write(Stream stream, MetadataStream metadataStream);
    }
}
