/*
 * Wraps one LiveStreamEvent unchanged so that it can be raised as an event argument.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.CloudEvent
{
    public class LiveStreamEventArgs : EventArgs
    {
        public LiveStreamEventArgs(LiveStreamEvent streamEvent)
        {
            StreamEvent = streamEvent;
        }

        public LiveStreamEvent StreamEvent { get; }
    }
}
