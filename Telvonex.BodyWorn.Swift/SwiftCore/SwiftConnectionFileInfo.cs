/*
 * It has no members of its own; GetConnectionFileAsync serializes whatever the handler returns.
 */
using Telvonex.BodyWorn.Swift.SwiftInterfaces;

namespace Telvonex.BodyWorn.Swift.SwiftCore
{
    public class SwiftConnectionFileInfo : ISwiftConnectionFileInfo
    {
    }
}
