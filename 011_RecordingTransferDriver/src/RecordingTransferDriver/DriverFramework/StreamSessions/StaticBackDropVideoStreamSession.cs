/*
 * Serves a JPEG backdrop stream: each frame request raises OnNewImageNeeded, encodes the image a
 * subscriber supplies, and paces output to about one frame per second. Every frame is marked as a
 * sync frame stamped with the current UTC time.
 */
using VideoOS.Platform.DriverFramework.Data;





using System;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Linq;
using Telvonex.BodyWornCamera.WebRTC.RTPBuffer;
using VideoOS.Platform.Data;
using System.Drawing.Imaging;
using VideoOS.Platform.DriverFramework;

namespace RecordingTransferDriver.DriverFramework.StreamSessions
{
    internal class StaticBackDropVideoStreamSession : LiveStreamSession
    {

        private int lastSequenceNumber;
        private DateTime lastFrameTimeUtc;
        private TimeSpan frameDuration = TimeSpan.FromMilliseconds(1000);


        public StaticBackDropVideoStreamSession(Guid sessionId) : base(sessionId)
        {

        }

        public event NewImageNeededEventHandler OnNewImageNeeded;

        public override void Close()
        {
            base.Close();
        }


        protected override bool GetLiveFrameInternal(TimeSpan timeout, out BaseDataHeader header, out byte[] jpegData)
        {
            NewImageNeededEventArgs eventArgs = new NewImageNeededEventArgs(DateTime.UtcNow);
            OnNewImageNeeded?.Invoke(this, eventArgs);
            // With no subscriber, or one that leaves Image null, no frame is produced.
            if (eventArgs.Image == null)
            {
                jpegData = null;
                header = null;
                return false;
            }
            jpegData = ToJpeg(eventArgs.Image);
            // Waits out the rest of the one-second frame time, capped at the timeout, and skips
            // waits of 20 ms or less. With the last frame 300 ms ago and a 500 ms timeout, the
            // wait is min(700, 500) = 500 ms. On the first call lastFrameTimeUtc is MinValue, so
            // the wait is negative and skipped.
            TimeSpan sleepTime = this.frameDuration - (DateTime.UtcNow - this.lastFrameTimeUtc);
            sleepTime = new TimeSpan(Math.Min(timeout.Ticks, sleepTime.Ticks));
            if (sleepTime > TimeSpan.FromMilliseconds(20))
            {
                Thread.Sleep(sleepTime);
            }

            this.lastFrameTimeUtc = DateTime.UtcNow;

            VideoHeader result = new VideoHeader() { CodecType = (uint)CodecTypeEnum.MJPEG };
            result.SequenceNumber = this.lastSequenceNumber++;
            result.Length = (ulong)jpegData.Length;
            result.TimestampFrame = DateTime.UtcNow;
            result.TimestampSync = DateTime.UtcNow;
            result.SyncFrame = true;
            header = result;
            return true;
        }

        private byte[] ToJpeg(System.Drawing.Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }




}
