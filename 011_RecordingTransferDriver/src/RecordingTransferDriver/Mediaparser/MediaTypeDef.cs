/*
 * Sample outcomes the frame parsers branch on: data, end, error.
 */
namespace RecordingTransferDriver.Mediaparser
{
    public class MediaTypeDef
    {
        public enum MediaType
        {
            MediaData = 0,
            EndOfStream = 1,
            Error = 2,
        };
    }
}
