/*
 * Mutable request filled by SwiftRoute and SwiftService; each part starts empty, so any part a
 * route leaves alone is not null.
 */
using Telvonex.BodyWorn.Swift.SwiftInterfaces;

namespace Telvonex.BodyWorn.Swift.SwiftCore
{
    public class BodyWornRequestDto : IBodyWornRequestDto
    {
        public AuthenticationDto AuthenticationDto { get; set; } = new AuthenticationDto();

        public ISwiftContainerDto ContainerDto { get; set; } = new SwiftContainerDto();

        public ObjectDto ObjectDto { get; set; } = new ObjectDto();
    }
}
