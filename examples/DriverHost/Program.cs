// Example: the VMS host's part for the RecordingTransferDriver. It stores one recording (the file, and a metadata file it writes) for a
// body-worn source (what the service does when a recording arrives), then, as the host: loads the
// driver's definition from RecordingTransferDriver.dll, creates its container for the source's
// hardware address, plays the recording back on each device and prints what the driver returns,
// then sends the live-session and live-metadata driver commands and reads live frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.DriverCommands;
using Telvonex.BodyWornCamera.Network;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCamera.User;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data;
using VideoOS.Platform.DriverFramework.Managers;

namespace DriverHost
{
    internal static class Program
    {
        /// <summary>
        /// Returns 1 when the recording argument is missing or names no existing file, and 0 after
        /// playback, the live commands and cleanup have run; exceptions from the driver or store
        /// are not caught here.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.WriteLine("usage: DriverHost.exe <recording.mkv> [seconds] [source id]");
                return 1;
            }

            // The seconds argument is parsed with the invariant culture, so "1.5" means one and a
            // half seconds on any locale; without it the clip lasts 2 seconds.
            var seconds = args.Length > 1 ? double.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture) : 2;
            var source = args.Length > 2 ? args[2] : "example-user";
            // The clip is placed an hour in the past so its whole span lies before now; for
            // example, 2 seconds gives start = now − 1 h and end = now − 59 min 58 s.
            var start = DateTime.UtcNow.AddHours(-1);
            var end = start.AddSeconds(seconds);
            var recordingId = StoreRecording(args[0], source, start, end);

            // The host: load the driver, as from its folder of drivers.
            var driver = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RecordingTransferDriver.dll"));
            // Single throws unless the assembly holds exactly one concrete DriverDefinition
            // subclass.
            var definitionType = driver.GetTypes().Single(t => typeof(DriverDefinition).IsAssignableFrom(t) && !t.IsAbstract);
            var definition = (DriverDefinition)Activator.CreateInstance(definitionType);
            var info = definition.GetDriverInfo();
            Console.WriteLine($"driver {info.Name} {info.Version} ({info.DriverId})");

            using (var container = definition.Connect(new Uri("http://" + source + "/"), Constants.DriverDefaultUser, null, new List<HardwareSetting>()))
            {
                var devices = container.ConfigurationManager.GetDevices();
                foreach (var device in devices)
                {
                    Play(container.PlaybackManager, device, start);
                }

                Live(container, devices, source);
            }

            // Removes the stored recording and the metadata file StoreRecording wrote to the temp
            // folder; both paths derive from the same recording id.
            new LocalRecordingDataStore(Constants.RecordingDataDirectory).DeleteRecording(recordingId);
            File.Delete(Path.Combine(Path.GetTempPath(), recordingId + Constants.ContainerMetadataFileSuffix));
            return 0;
        }

        private static RecordingId StoreRecording(string file, string source, DateTime start, DateTime end)
        {
            var store = new LocalRecordingDataStore(Constants.RecordingDataDirectory);
            // A random GUID in N format keeps each run's recording id distinct.
            var recordingId = new RecordingId("example-" + Guid.NewGuid().ToString("N"));
            // The size argument is the file length divided by 1e6, e.g. 5,000,000 bytes gives 5.0.
            var clip = new MediaClip(recordingId, MediaFileType.MatroskaFile, MediaTypeFlag.Video | MediaTypeFlag.Audio, start, end, new FileInfo(file).Length / 1e6, Path.GetFullPath(file));
            var metadataFile = Path.Combine(Path.GetTempPath(), recordingId + Constants.ContainerMetadataFileSuffix);
            // Both metadata entries go into one file through the same stream, in order, with first
            // arguments 0 and 1000.
            using (var stream = File.Create(metadataFile))
            {
                new MetadataTransferFileService().WriteData(stream, new MetadataTransferData(0, "<gps lat=\"55.60\" lon=\"13.00\"/>"));
                new MetadataTransferFileService().WriteData(stream, new MetadataTransferData(1000, "<gps lat=\"55.61\" lon=\"13.01\"/>"));
            }

            var metadataClip = new MediaClip(recordingId, MediaFileType.MetadataXml, MediaTypeFlag.Metadata, start, end, 0, metadataFile);
            // Wait blocks until the store has created the recording, so it exists before the
            // driver is loaded and asked to play it back.
            store.CreateAsync(recordingId, new RecordingInfo(new UserSourceIdFactory().CreateNew(source), new PropertyCollection(source)), false, new List<MediaClip> { clip, metadataClip }).Wait();
            Console.WriteLine($"recording {recordingId} of {source}: {start:HH:mm:ss.fff} - {end:HH:mm:ss.fff} UTC");
            return recordingId;
        }

        private static void Play(PlaybackManager playback, DeviceDefinition device, DateTime start)
        {
            Console.WriteLine($"playback {device.DisplayName} ({device.Codec})");
            var id = playback.Create(device.DeviceId.ToString());
            // MoveTo with the exact start time fails when the device has no data there; the
            // playback session is still destroyed before returning.
            if (!playback.MoveTo(id, start, MoveCriteria.Exact))
            {
                Console.WriteLine("  MoveTo: no recording");
                playback.Destroy(id);
                return;
            }

            // Reads until ReadData returns null, navigating to the next part after each read; the
            // session is destroyed on both exit paths.
            for (var read = playback.ReadData(id); read != null; read = playback.ReadData(id))
            {
                Console.WriteLine($"  read: {read.Frames.Count} frames, first {Describe(read.Frames.First().Header, read.Frames.First().Data)}, next {read.Next:HH:mm:ss.fff}");
                playback.Navigate(id, NavigateCriteria.Next);
            }

            Console.WriteLine("  end of clip");
            playback.Destroy(id);
        }

        private static void Live(Container container, ICollection<DeviceDefinition> devices, string source)
        {
            // One live stream session per device is opened before the live-session command is
            // sent, so each can be asked for a frame afterwards.
            var sessions = devices.ToDictionary(d => d, d => container.StreamManager.Create(d.DeviceId.ToString(), Guid.NewGuid()));
            // Driver commands go to the first camera device only.
            var video = devices.First(d => d.DeviceType == DeviceType.Camera).DeviceId.ToString();
            var sessionId = Guid.NewGuid().ToString();
            Command(container, DriverCommandDefinitionId.LiveSessionId, video, Xml(new LiveSessionData
            {
                LiveSessionType = LiveSessionType.Start,
                ServerAddress = "127.0.0.1",
                ServerPort = 55771,
                User = "example",
                Password = "example",
                LiveTargetId = source,
                LiveSessionId = sessionId,
                SecurityMode = CertificateValidationMode.AllowHost
            }));
            Command(container, DriverCommandDefinitionId.LiveMetadataId, video, Xml(new LiveMetadata
            {
                Data = "<gps lat=\"55.6\" lon=\"13.0\"/>",
                UtcTimeString = DateTime.UtcNow.ToString("o"),
                TargetId = source
            }));
            // Each session gets one live frame request with a 200 ms timeout and is destroyed
            // right after, before the stop command is sent.
            foreach (var session in sessions)
            {
                var result = container.StreamManager.GetLiveFrame(session.Value, TimeSpan.FromMilliseconds(200));
                Console.WriteLine($"live {session.Key.DisplayName}: {result.Status} {(result.Header == null ? string.Empty : Describe(result.Header, result.Data))}");
                container.StreamManager.Destroy(session.Value);
            }

            // The stop command uses the same session id generated for the start command.
            Command(container, DriverCommandDefinitionId.LiveSessionId, video, Xml(new LiveSessionData { LiveSessionType = LiveSessionType.Stop, LiveSessionId = sessionId, SecurityMode = CertificateValidationMode.AllowHost }));
        }

        private static void Command(Container container, string commandId, string deviceId, string parameter)
        {
            Console.WriteLine("command: " + container.CommandManager.Execute(commandId, deviceId, parameter));
            // Drains every queued driver event after each command, so the events that command
            // raised print under it.
            while (container.EventManager.TryTakeEvent(out var device, out var eventId))
            {
                // Known live-stream event ids get names; any other id is printed as is.
                var name = eventId == Constants.LiveStreamStarted ? "LiveStreamStarted" : eventId == Constants.LiveStreamStopped ? "LiveStreamStopped" : eventId.ToString();
                Console.WriteLine($"  event {name} on {device}");
            }
        }

        private static string Xml<T>(T data)
        {
            // Serializes with the type argument T, giving the XML text passed as the command
            // parameter.
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, data);
            return writer.ToString();
        }

        private static string Describe(BaseDataHeader header, byte[] data)
        {
            switch (header)
            {
                case VideoHeader video:
                    return $"video codec {video.CodecType} {(video.SyncFrame ? "sync" : "delta")} at {video.TimestampFrame:HH:mm:ss.fff}, {data.Length} bytes";
                case AudioHeader audio:
                    // The first two data bytes are printed in hex to show the start of the ADTS
                    // header.
                    return $"audio codec {audio.CodecType} {audio.Frequency} Hz x{audio.ChannelCount} at {audio.Timestamp:HH:mm:ss.fff}, {data.Length} bytes (ADTS {data[0]:X2}{data[1]:X2})";
                case MetadataHeader metadata:
                    return $"metadata at {metadata.Timestamp:HH:mm:ss.fff}: {Encoding.UTF8.GetString(data)}";
                default:
                    return header.GetType().Name;
            }
        }
    }
}
