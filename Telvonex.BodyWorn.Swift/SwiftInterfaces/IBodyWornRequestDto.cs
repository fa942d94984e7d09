namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// One request of the body-worn camera system: its credentials, the container (user, device or
    /// recording) it concerns and the object (file or metadata) it carries. None of them is null.
    /// </summary>
    public interface IBodyWornRequestDto
    {
        AuthenticationDto AuthenticationDto { get; }

        ISwiftContainerDto ContainerDto { get; }

        ObjectDto ObjectDto { get; }
    }
}
