/*
 * Tests event search over recorded and live ONVIF metadata. Each test writes packets for a device
 * id through MetadataRecording. It then runs an EventSearcher, or a MetadataPlaybackReader on its
 * own, over a time range and checks the matches raised through OnMatch and the per-device counts
 * in the returned report. The playback tests record first and search afterwards. The live test
 * records while the search runs, then ends it by cancelling its token, which still yields a
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Metadata;
using Telvonex.OptimizerCommon.Metadata.EventSearch;
using Telvonex.OptimizerCommon.Metadata.Source;
using Telvonex.OptimizerCommon.Util.Data;
using VideoOS.Platform;
using VideoOS.Platform.StandIn;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class EventSearchTests
    {
        /// <summary>
        /// Builds one metadata packet holding a single event. The topic goes into wsnt:Topic,
        /// source becomes the Camera item under tt:Source, and each (Name, Value) pair becomes a
        /// tt:SimpleItem under tt:Data. Values are spliced into the XML as given.
        /// </summary>
        private static string Packet(string topic, string source, params (string Name, string Value)[] data) =>
            "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\">" +
            "<tt:Event><wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">" + topic + "</wsnt:Topic>" +
            "<wsnt:Message><tt:Message UtcTime=\"2026-03-01T10:00:00Z\" PropertyOperation=\"Changed\">" +
            "<tt:Source><tt:SimpleItem Name=\"Camera\" Value=\"" + source + "\"/></tt:Source>" +
            "<tt:Data>" + string.Concat(data.Select(d => "<tt:SimpleItem Name=\"" + d.Name + "\" Value=\"" + d.Value + "\"/>")) + "</tt:Data>" +
            "</tt:Message></wsnt:Message></wsnt:NotificationMessage></tt:Event></tt:MetadataStream>";

        [Fact]
        public async Task RulesMatchParsedEventsOnNumericAndStringConditions()
        {
            var start = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            // The packets are one second apart. The first three are plate reads that the rules
            // below tell apart, the fourth has a topic no rule names, and the fifth is cut off
            // mid-document so it cannot be parsed.
            var packets = new[]
            {
                (start, Packet("tns1:LicensePlate/Read", "Gate 1", ("Plate", "ABC123"), ("Speed", "42.5"))),
                (start.AddSeconds(1), Packet("tns1:LicensePlate/Read", "Gate 1", ("Plate", "XYZ789"), ("Speed", "42"))),
                (start.AddSeconds(2), Packet("tns1:LicensePlate/Read", "Gate 1", ("Plate", "abc123"), ("Speed", "80"))),
                (start.AddSeconds(3), Packet("tns1:VideoSource/Motion", "Gate 1", ("State", "true"))),
                (start.AddSeconds(4), "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\"><tt:Event>"),
            };
            var device = new Item(new FQID(null, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Metadata), "Gate camera metadata");
            foreach (var packet in packets)
            {
                // Each packet is stored under the device's object id with its own timestamp.
                MetadataRecording.Record(device.FQID.ObjectId, packet.Item1, packet.Item2);
            }

            // Recorded two minutes in, past the one-minute search range, so neither rule may
            // report this plate and it must not count as an event.
            MetadataRecording.Record(device.FQID.ObjectId, start.AddMinutes(2), Packet("tns1:LicensePlate/Read", "Gate 1", ("Plate", "ABC999"), ("Speed", "45")));
            var reader = new MetadataPlaybackReader();
            var progress = new List<double>();
            // Progress values are collected so the test can check that the last one reported is 1.
            reader.OnProgress += (s, e) => progress.Add(e.Progress);
            var searcher = new EventSearcher(reader);
            // Rule "plates" needs a Camera source item containing "gate" in any case ("Gate 1"
            // passes), a Plate condition on "ABC" and a Speed from 40 to 50. Only the first packet
            // fits: 42.5 is in range, XYZ789 fails the plate, and the third packet's speed of 80
            // is out of range.
            searcher.EventRules.Add(new EventRule("plates", "tns1:LicensePlate/Read",
                sourceConditions: new[] { new StringCondition("Camera", "gate", partialMatch: true, ignoreCase: true) },
                dataConditions: new ICondition[] { new StringCondition("Plate", "ABC"), new NumericCondition("Speed", 40, 50) }));
            // Rule "fast" has no source condition and matches any speed from 70 up, so only the
            // third packet (80) hits it.
            searcher.EventRules.Add(new EventRule("fast", "tns1:LicensePlate/Read",
                dataConditions: new[] { new NumericCondition("Speed", 70, double.MaxValue) }));
            var matches = new List<MatchEventArgs>();
            searcher.OnMatch += (s, e) => matches.Add(e);

            // Only the range from start to start plus one minute is searched.
            var report = await searcher.StartAsync(new SearchParameters(new List<Item> { device }, new TimeRange(start, start.AddMinutes(1)), true));

            // Matches arrive in packet order: "plates" from the first packet, then "fast" from the
            // third.
            Assert.Equal(new[] { "plates", "fast" }, matches.Select(m => m.MatchedRule.Name));
            // The matched event's data items come with the match, and this also shows the "ABC"
            // condition accepting "ABC123".
            Assert.Equal("ABC123", matches[0].SimpleItems.Single(i => i.Name == "Plate").Value);
            var deviceReport = report.DeviceReports[new DeviceId(device)];
            Assert.Equal(2, deviceReport.MatchCount);
            // Four events are parsed: the three plate reads and the motion event. The cut-off
            // packet yields no event, and the packet at two minutes is out of range.
            Assert.Equal(4, deviceReport.EventCount);
            // The cut-off fifth packet is tallied as the one parse error in the device's metadata
            // contents.
            Assert.Equal(1, searcher.MetadataContents[new DeviceId(device)].ErrorCount);
            // The searched range ends at the requested end, not at the later recorded packet.
            Assert.Equal(start.AddMinutes(1), deviceReport.SearchedRanges.To);
            Assert.Equal(1, progress.Last());
        }

        [Fact]
        public async Task AnEventThatFollowsASkippedPtzStreamInThePacketIsStillMatched()
        {
            var start = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            var device = new Item(new FQID(null, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Metadata), "Dome metadata");
            // The PTZStream element is inserted before tt:Event in the same packet, so the parser
            // must step over it to reach the door event.
            MetadataRecording.Record(device.FQID.ObjectId, start, Packet("tns1:Device/Door", "Dome", ("State", "open"))
                .Replace("<tt:Event>", "<tt:PTZStream><tt:PTZStatus/></tt:PTZStream><tt:Event>"));
            var searcher = new EventSearcher(new MetadataPlaybackReader());
            searcher.EventRules.Add(new EventRule("door", "tns1:Device/Door", dataConditions: new[] { new StringCondition("State", "open") }));
            var matches = new List<MatchEventArgs>();
            searcher.OnMatch += (s, e) => matches.Add(e);

            var report = await searcher.StartAsync(new SearchParameters(new List<Item> { device }, new TimeRange(start, start.AddMinutes(1)), true));

            Assert.Equal("door", Assert.Single(matches).MatchedRule.Name);
            // The PTZ part adds no event of its own; only the door event is counted.
            Assert.Equal(1, report.DeviceReports[new DeviceId(device)].EventCount);
        }

        [Fact]
        public async Task AnEntryWhoseDeviceIsNotResolvedIsLeftOutOfTheRead()
        {
            var start = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            var device = new Item(new FQID(null, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Metadata), "Hall metadata");
            MetadataRecording.Record(device.FQID.ObjectId, start, Packet("tns1:Device/Door", "Hall", ("State", "open")));

            // Reads two devices directly. The first has a freshly made id that names no device,
            // and the second is the recorded one.
            var ranges = await new MetadataPlaybackReader().StartAsync(new SearchParameters(new List<DeviceParameters>
            {
                new DeviceParameters(new DeviceId(Guid.NewGuid().ToString()), new TimeRangeCollection(start, start.AddMinutes(1))),
                new DeviceParameters(device, new TimeRange(start, start.AddMinutes(1))),
            }, true));

            // Only the recorded device comes back, with its range ending at the requested end.
            Assert.Equal(start.AddMinutes(1), Assert.Single(ranges).Value.To);
        }

        [Fact]
        public async Task LiveMetadataIsSearchedUntilCancelled()
        {
            var device = new Item(new FQID(null, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Metadata), "Door metadata");
            var searcher = new EventSearcher(new MetadataLiveReader());
            searcher.EventRules.Add(new EventRule("door", "tns1:Device/Door", dataConditions: new[] { new StringCondition("State", "open") }));
            // TrySetResult is used because several open events may match before the loop stops,
            // and only the first is kept.
            var matched = new TaskCompletionSource<MatchEventArgs>();
            searcher.OnMatch += (s, e) => matched.TrySetResult(e);
            var started = DateTime.UtcNow;

            using (var cts = new CancellationTokenSource())
            {
                // An empty TimeRangeCollection goes with the live reader, and the search keeps
                // running until the token is cancelled.
                var search = searcher.StartAsync(new SearchParameters(new List<DeviceParameters> { new DeviceParameters(device, new TimeRangeCollection()) }, true), cts.Token);
                // Keeps recording a closed and then an open door event every 50 ms while the
                // search runs, stopping on the first match or after ten seconds.
                while (!matched.Task.IsCompleted && DateTime.UtcNow - started < TimeSpan.FromSeconds(10))
                {
                    MetadataRecording.Record(device.FQID.ObjectId, DateTime.UtcNow, Packet("tns1:Device/Door", "Door 3", ("State", "closed")));
                    MetadataRecording.Record(device.FQID.ObjectId, DateTime.UtcNow, Packet("tns1:Device/Door", "Door 3", ("State", "open")));
                    await Task.Delay(50);
                }

                // Cancelling ends the live search; awaiting it then yields the report rather than
                // an exception.
                cts.Cancel();
                var report = await search;

                // Only the open event matches. SimpleItems holds just the State data item, not the
                // Camera source item, so Single() finds it.
                Assert.Equal("open", (await matched.Task).SimpleItems.Single().Value);
                // The searched range starts no earlier than one second before the search began.
                Assert.True(report.DeviceReports[new DeviceId(device)].SearchedRanges.From >= started.AddSeconds(-1));
            }
        }
    }
}
