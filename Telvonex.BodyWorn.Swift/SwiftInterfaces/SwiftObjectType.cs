namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// Origin of a metadata object: App for a bookmark made by the user.
    /// </summary>
    public enum SwiftObjectType
    {
        Unknown,
        App
    }
}
