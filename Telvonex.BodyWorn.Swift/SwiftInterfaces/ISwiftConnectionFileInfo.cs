namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// The connection file handed to the body-worn camera system, written back as JSON.
    /// </summary>
    public interface ISwiftConnectionFileInfo
    {
    }
}
