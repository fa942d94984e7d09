namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// Kind of an uploaded file; a name the system sends that is not listed reads as Unknown.
    /// </summary>
    public enum SwiftFileType
    {
        Unknown,
        Evidence
    }
}
