/*
 * Supplies live frames by raising OnNewImageNeeded with the current UTC time and, when a handler
 * sets an image, returning it JPEG-encoded; otherwise the base class answers. Frames are paced to
 * about one per second within the caller's timeout, each carrying the next sequence number from 0
 * and marked as a sync frame.
 */
using System;
using System.Linq;
using VideoOS.Platform.DriverFramework.Data;
using VideoOS.Platform.DriverFramework.Managers;
using VideoOS.Platform.DriverFramework;
using System.IO;
using System.Drawing;
using System.Threading;

namespace RecordingTransferDriver.DriverFramework
{
	public class ImageSessionEnabledStreamManager : SessionEnabledStreamManager
	{
		public ImageSessionEnabledStreamManager(Container container) : base(container) { }

		public event NewImageNeededEventHandler OnNewImageNeeded;

		int lastSequenceNumber = 0;
		DateTime lastFrameTimeUtc;
		TimeSpan frameDuration = TimeSpan.FromMilliseconds(1000);

		public override GetLiveFrameResult GetLiveFrame(Guid sessionId, TimeSpan timeout)
		{
			var args = new NewImageNeededEventArgs(DateTime.UtcNow);
			if (OnNewImageNeeded != null)
				OnNewImageNeeded(this, args);
			if (args.Image == null)
				return base.GetLiveFrame(sessionId, timeout);
			byte[] data = ToJpeg(args.Image);

			// Waits out the rest of the one-second interval, capped by timeout: 300 ms after the
			// last frame with a 5 s timeout it sleeps 700 ms; on the first call lastFrameTimeUtc
			// is DateTime.MinValue, the result is negative and no sleep happens.
			TimeSpan sleepTime = frameDuration - (DateTime.UtcNow - lastFrameTimeUtc);
			sleepTime = new TimeSpan(Math.Min(timeout.Ticks, sleepTime.Ticks));
			if (sleepTime > TimeSpan.FromMilliseconds(20))
				Thread.Sleep(sleepTime);
			lastFrameTimeUtc = DateTime.UtcNow;

			var header = new VideoHeader()
			{
				CodecType = (uint)VideoCodecType.JPEG,
				SequenceNumber = lastSequenceNumber++,
				Length = (ulong)data.Length,
				TimestampFrame = DateTime.UtcNow,
				TimestampSync = DateTime.UtcNow,
				SyncFrame = true
			};
			return new GetLiveFrameResult(StreamLiveStatus.ok, header, data);
		}

		private byte[] ToJpeg(Image image)
		{
			using (var stream = new MemoryStream())
			{
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
				return stream.ToArray();
			}
		}
	}
}
