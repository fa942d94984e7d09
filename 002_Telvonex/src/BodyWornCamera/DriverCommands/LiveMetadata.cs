/*
 * Plain settable holder of live metadata text, its UTC time string and its target id.
 */
namespace Telvonex.BodyWornCamera.DriverCommands
{
    public class LiveMetadata
    {
        public string Data { get; set; }

        public string UtcTimeString { get; set; }

        public string TargetId { get; set; }
    }
}
