namespace Telvonex.BodyWornCamera.Recording
{
    /// <summary>
    /// One metadata frame of a recording: its offset from the recording start and its XML.
    /// </summary>
    public class MetadataTransferData
    {
        public MetadataTransferData(int offsetMS, string metadata)
        {
            OffsetMS = offsetMS;
            Metadata = metadata;
        }

        public int OffsetMS { get; }

        public string Metadata { get; }
    }
}
