/*
 * Pairs a SwiftError with a settable occurrence count that starts at 1.
 */
namespace Telvonex.BodyWornCameraService.Swift
{
    internal class SwiftErrorInfo
    {
        public SwiftErrorInfo(SwiftError error) => Error = error;

        public SwiftError Error { get; }

        public int ErrorCount { get; set; } = 1;
    }
}
