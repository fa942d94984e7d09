namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// Listener binding asked of the callback handler; the service binds its listeners itself
    /// (SwiftHttpConfiguration), so SwiftService never asks for it.
    /// </summary>
    public interface ISwiftServerBindingConfiguration
    {
    }
}
