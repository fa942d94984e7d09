/*
 * Carries the new ServiceState to handlers of a state-change event.
 */
using System;

namespace Telvonex.BodyWornCamera.Service
{
    public class ServiceStateChangedEventArgs : EventArgs
    {
        public ServiceStateChangedEventArgs(ServiceState state)
        {
            State = state;
        }

        public ServiceState State { get; }
    }
}
