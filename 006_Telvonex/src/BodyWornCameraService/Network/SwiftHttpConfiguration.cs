/*
 * Holds the scheme, addresses and ports from which SwiftHttpListener builds its public and local
 * plain-HTTP bindings.
 */
namespace Telvonex.BodyWornCameraService.Network
{
    class SwiftHttpConfiguration
    {
        public string Scheme { get; set; }

        public int LocalPort { get; set; }

        public string LocalIPAddress { get; set; }
        public string PublicIPAddress { get; set; }

        public int PublicPort { get; set; }
    }
}
