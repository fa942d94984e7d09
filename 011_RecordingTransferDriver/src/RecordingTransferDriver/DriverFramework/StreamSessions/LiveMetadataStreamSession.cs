/*
 * Delivers live metadata strings from the shared metadata buffer as UTF-8 frames. Each call takes
 * one entry without waiting. When the buffer is empty, it sleeps for the whole timeout and reports
 * no data, so the framework polls again.
 */
using Telvonex.BodyWornCamera.WebRTC.RTPBuffer;
using RecordingTransferDriver.Util;
using System;
using System.Text;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data;

namespace RecordingTransferDriver.DriverFramework.StreamSessions
{
    class LiveMetadataStreamSession : LiveStreamSession
    {
        private readonly MetadataBuffer metadataBuffer;
        private int sequenceNumber;

        public LiveMetadataStreamSession(Guid sessionId, MetadataBuffer metadataBuffer) : base(sessionId)
        {
            this.metadataBuffer = metadataBuffer;
            this.sequenceNumber = 0;
        }

        public override void Close()
        {
            base.Close();
        }

        protected override bool GetLiveFrameInternal(TimeSpan timeout, out BaseDataHeader header, out byte[] metadata)
        {
            Metadata receivedMetadata = metadataBuffer.GetMetadata();
            if (receivedMetadata != null)
            {
                if (receivedMetadata.NewSession)
                {
                    DriverLog.Debug("New Metadata NewSession targetId: " + receivedMetadata.TargetId);
                }

                // The sequence number rises by one per delivered entry and is not reset on a new
                // session; the timestamp is the entry's own Time.
                metadata = Encoding.UTF8.GetBytes(receivedMetadata.Data);
                MetadataHeader metadataHeader = new MetadataHeader();
                metadataHeader.SequenceNumber = sequenceNumber++;
                metadataHeader.Length = (ulong)metadata.Length;
                metadataHeader.Timestamp = receivedMetadata.Time;
                header = metadataHeader;

                return true;
            }

            return this.WaitForData((int)timeout.TotalMilliseconds, out header, out metadata);
        }
    }
}
