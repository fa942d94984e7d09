// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;
using System.Collections.Generic;
using VideoOS.Platform.DriverFramework.Data;

namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>A stream manager that keeps one BaseStreamSession per session id.</summary>
    public abstract class SessionEnabledStreamManager : StreamManager
    {
        private readonly Dictionary<Guid, BaseStreamSession> sessions = new Dictionary<Guid, BaseStreamSession>();

        protected SessionEnabledStreamManager(Container container) : base(container)
        {
        }

        public override Guid Create(string deviceId, Guid streamId)
        {
            var sessionId = Guid.NewGuid();
            var session = CreateSession(deviceId, streamId, sessionId);
            lock (sessions)
            {
                sessions[sessionId] = session;
            }

            return sessionId;
        }

        public override void Destroy(Guid sessionId)
        {
            BaseStreamSession session;
            lock (sessions)
            {
                if (!sessions.TryGetValue(sessionId, out session))
                {
                    return;
                }

                sessions.Remove(sessionId);
            }

            session.Close();
        }

        public override GetLiveFrameResult GetLiveFrame(Guid sessionId, TimeSpan timeout)
        {
            BaseStreamSession session;
            lock (sessions)
            {
                sessions.TryGetValue(sessionId, out session);
            }

            if (session != null && session.GetLiveFrame(timeout, out BaseDataHeader header, out byte[] data))
            {
                return new GetLiveFrameResult(StreamLiveStatus.ok, header, data);
            }

            return new GetLiveFrameResult(StreamLiveStatus.NoData, null, null);
        }

        /// <summary>A device the driver does not handle has no live stream.</summary>
        protected virtual BaseStreamSession CreateSession(string deviceId, Guid streamId, Guid sessionId)
        {
            throw new NotSupportedException("No live stream for device " + deviceId);
        }
    }
}
