/*
 * Parses a message string into its EventMethod.
 */
namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents
{
    internal interface IEventMethodParserService
    {
        Receive.EventMethod Parse(string messageString);
    }
}
