// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;

namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>Live streams: the host opens a session per device stream and pulls frames from it.</summary>
    public abstract class StreamManager : ManagerBase
    {
        protected StreamManager(Container container) : base(container)
        {
        }

        public abstract Guid Create(string deviceId, Guid streamId);

        public abstract void Destroy(Guid sessionId);

        public abstract GetLiveFrameResult GetLiveFrame(Guid sessionId, TimeSpan timeout);
    }
}
