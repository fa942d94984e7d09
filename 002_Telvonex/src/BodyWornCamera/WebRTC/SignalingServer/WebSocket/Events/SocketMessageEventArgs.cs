/*
 * Carries one websocket text message as received. The peer-to-peer client classifies it by its
 * header.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.Events
{
    public class SocketMessageEventArgs : EventArgs
    {
        public SocketMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
