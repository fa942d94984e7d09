/*
 * Base class for the live sessions. The sealed GetLiveFrame runs the subclass's
 * GetLiveFrameInternal and turns any exception into a logged, tracked ConnectionLostException
 * carrying the message and stack trace. NoData and WaitForData both return false with null
 * outputs. WaitForData first sleeps for the timeout because the buffers give no signal to wait on,
 * which keeps an empty stream from being polled in a tight loop.
 */
using Telvonex.ApplicationTracking;
using RecordingTransferDriver.Util;
using System;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data;
using VideoOS.Platform.DriverFramework.Exceptions;
using VideoOS.Platform.DriverFramework.Managers;

namespace RecordingTransferDriver.DriverFramework.StreamSessions
{
    abstract class LiveStreamSession : BaseStreamSession
    {
        public LiveStreamSession(Guid sessionId)
        {
            this.Id = sessionId;
        }

        public Guid Id { get; }

        public sealed override bool GetLiveFrame(TimeSpan timeout, out BaseDataHeader header, out byte[] data)
        {
            try
            {
                return GetLiveFrameInternal(timeout, out header, out data);
            }
            catch (Exception e)
            {
                DriverLog.Error("GetLiveFrame Exception: " + e?.ToString());
                TrackerFactory.Instance.TrackError("GetLiveFrame Error", e);
                throw new ConnectionLostException(e.Message + e.StackTrace);
            }
        }

        protected abstract bool GetLiveFrameInternal(TimeSpan timeout, out BaseDataHeader header, out byte[] data);

        public override void Close()
        {
        }


        protected bool NoData(out BaseDataHeader header, out byte[] data)
        {
            header = null;
            data = null;
            return false; //no data
        }

        protected bool WaitForData(int millisecondsTimeout, out BaseDataHeader header, out byte[] data)
        {
            System.Threading.Thread.Sleep(millisecondsTimeout); //because no signaling we must wait, in order to make things smooth
            header = null;
            data = null;
            return false; //data might be coming
        }
    }
}
