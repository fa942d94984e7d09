/*
 * Parses a message string into its EventType.
 */
namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents
{
    internal interface IEventTypeParserService
    {
        Receive.EventType Parse(string messageString);
    }
}
