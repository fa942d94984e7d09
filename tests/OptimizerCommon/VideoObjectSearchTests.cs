/*
 * Tests that the video object reader builds tracked objects from recorded analytics metadata
 * frames. Frame, Human and Vehicle produce metadata XML: Human is object 1 with a red color
 * cluster and a box 0.2 wide at a chosen left edge, and Vehicle is object 2 with its class given
 * as a candidate. Each test records frames for a fresh camera id through MetadataRecording, runs
 * VideoObjectReader over a MetadataPlaybackReader, and collects whatever OnObjectsFound reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telvonex.OptimizerCommon.Metadata;
using Telvonex.OptimizerCommon.Metadata.Source;
using Telvonex.OptimizerCommon.Metadata.VideoObjectSearch;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Data;
using VideoOS.Platform;
using VideoOS.Platform.StandIn;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class VideoObjectSearchTests
    {
        /// <summary>
        /// When deleted is given, the frame also carries an ObjectTree Delete for that object id.
        /// </summary>
        private static string Frame(DateTime time, string objects, string deleted = null) =>
            "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\"><tt:VideoAnalytics>" +
            "<tt:Frame UtcTime=\"" + time.ToString("o") + "\" Source=\"VideoSource_1\">" + objects +
            (deleted == null ? string.Empty : "<tt:ObjectTree><tt:Delete ObjectId=\"" + deleted + "\"/></tt:ObjectTree>") +
            "</tt:Frame></tt:VideoAnalytics></tt:MetadataStream>";

        private static string Human(double left) =>
            "<tt:Object ObjectId=\"1\"><tt:Appearance><tt:Shape><tt:BoundingBox left=\"" + left + "\" top=\"0.5\" right=\"" + (left + 0.2) + "\" bottom=\"0\"/></tt:Shape>" +
            "<tt:Color><tt:ColorCluster><tt:Color X=\"255\" Y=\"0\" Z=\"0\"/></tt:ColorCluster></tt:Color>" +
            "<tt:Class><tt:Type Likelihood=\"0.9\">Human</tt:Type></tt:Class></tt:Appearance></tt:Object>";

        /// <summary>
        /// The class is given as a ClassCandidate with separate Type and Likelihood elements,
        /// unlike Human's Type carrying a Likelihood attribute, so both forms are exercised.
        /// </summary>
        private const string Vehicle =
            "<tt:Object ObjectId=\"2\"><tt:Appearance><tt:Shape><tt:BoundingBox left=\"0.2\" top=\"-0.2\" right=\"0.6\" bottom=\"-0.6\"/></tt:Shape>" +
            "<tt:Class><tt:ClassCandidate><tt:Type>Vehicle</tt:Type><tt:Likelihood>0.8</tt:Likelihood></tt:ClassCandidate></tt:Class></tt:Appearance></tt:Object>";

        [Fact]
        public async Task TrackedObjectsAreAssembledFromRecordedAnalyticsFrames()
        {
            var start = new DateTime(2026, 4, 1, 8, 0, 0, DateTimeKind.Utc);
            var device = new Item(new FQID(null, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Camera), "Entrance");
            MetadataRecording.Record(device.FQID.ObjectId, start, Frame(start, Human(-0.8) + Vehicle));
            MetadataRecording.Record(device.FQID.ObjectId, start.AddSeconds(2), Frame(start.AddSeconds(2), Human(-0.4)));
            // Object 1 moves right across three frames two seconds apart, and the last frame
            // deletes it.
            MetadataRecording.Record(device.FQID.ObjectId, start.AddSeconds(4), Frame(start.AddSeconds(4), Human(0.0), deleted: "1"));
            var reader = new VideoObjectReader(new MetadataPlaybackReader());
            var found = new List<VideoObject>();
            reader.OnObjectsFound += (s, e) => found.AddRange(e.VideoObjects);

            var report = await reader.StartAsync(new SearchParameters(new List<Item> { device }, new TimeRange(start, start.AddMinutes(1)), true));

            Assert.Equal(new[] { ObjectClassType.Human, ObjectClassType.Vehicle }, found.Select(o => (ObjectClassType)o.ObjectClassType).ToArray());
            var human = found[0];
            // The human spans from the first frame to the deleting frame: 0 to 4 seconds.
            Assert.Equal(TimeSpan.FromSeconds(4), human.Duration);
            Assert.True(human.TryGetColor(ObjectColor.Any, out var color));
            // The color cluster X=255, Y=0, Z=0 resolves to Red.
            Assert.Equal(KnownColor.Red, color);
            Assert.Equal(0.4f, human.ObjectTrackingInfo.Habitat.Right - human.ObjectTrackingInfo.Habitat.Left, 3);
            var deviceReport = report.DeviceReports[new DeviceId(device)];
            // Two objects, ids 1 and 2, even though object 1 appears in three frames.
            Assert.Equal(2, deviceReport.ObjectCount);
            // Type and color were both detected, because Human carries a color while Vehicle does
            // not.
            Assert.Equal(ObjectAttribute.ObjectType | ObjectAttribute.Color, (ObjectAttribute)deviceReport.DetectedObjectAttributes);

            var json = JsonConvert.SerializeObject(deviceReport);
            // The flags serialize as their names under ObjectAttributes and read back as the same
            // value.
            Assert.Contains("\"ObjectAttributes\":\"ObjectType, Color\"", json);
            Assert.Equal(deviceReport.DetectedObjectAttributes, JsonConvert.DeserializeObject<DeviceReport>(json).DetectedObjectAttributes);
        }

        [Fact]
        public async Task AnObjectSearchedNewestFirstStaysOneObjectWhenItsFramesSpanMoreThanTenMinutes()
        {
            var start = new DateTime(2026, 4, 1, 9, 0, 0, DateTimeKind.Utc);
            var device = new Item(new FQID(null, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Camera), "Hall");
            // One frame every 8 minutes: each gap stays under ten minutes, but the whole track
            // spans 24.
            foreach (var time in new[] { 0, 8, 16, 24 }.Select(m => start.AddMinutes(m)))
            {
                MetadataRecording.Record(device.FQID.ObjectId, time, Frame(time, Human(-0.8)));
            }

            var reader = new VideoObjectReader(new MetadataPlaybackReader());
            var found = new List<VideoObject>();
            reader.OnObjectsFound += (s, e) => found.AddRange(e.VideoObjects);

            await reader.StartAsync(new SearchParameters(new List<Item> { device }, new TimeRange(start, start.AddMinutes(30)), false));

            // The four frames join into one object lasting from 0 to 24 minutes, rather than being
            // split once the span passes ten minutes.
            Assert.Equal(TimeSpan.FromMinutes(24), Assert.Single(found).Duration);
        }
    }
}
