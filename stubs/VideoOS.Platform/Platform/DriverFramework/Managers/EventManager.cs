// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>The driver raises device events here; the host takes them in order.</summary>
    public class EventManager : ManagerBase
    {
        private readonly Queue<KeyValuePair<string, Guid>> events = new Queue<KeyValuePair<string, Guid>>();

        public EventManager(Container container) : base(container)
        {
        }

        public void NewEvent(string deviceId, Guid eventId)
        {
            lock (events)
            {
                events.Enqueue(new KeyValuePair<string, Guid>(deviceId, eventId));
            }
        }

        /// <summary>The host's call: the oldest event not yet taken.</summary>
        public bool TryTakeEvent(out string deviceId, out Guid eventId)
        {
            lock (events)
            {
                if (events.Count == 0)
                {
                    deviceId = null;
                    eventId = Guid.Empty;
                    return false;
                }

                var next = events.Dequeue();
                deviceId = next.Key;
                eventId = next.Value;
                return true;
            }
        }
    }
}
