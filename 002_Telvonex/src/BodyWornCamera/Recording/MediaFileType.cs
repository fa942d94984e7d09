/*
 * Kinds of media file: a Matroska file or an XML metadata file.
 */
namespace Telvonex.BodyWornCamera.Recording
{
    public enum MediaFileType
    {
        MatroskaFile,
        MetadataXml
    }
}
