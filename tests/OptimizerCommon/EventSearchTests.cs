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
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class EventSearchTests
    {
        /// <summary>Hands on recorded metadata packets of one device, as a reader of the VMS would.</summary>
        private class PacketReader : IMetadataReader
        {
            private readonly IEnumerable<(DateTime Time, string Xml)> packets;

            public PacketReader(IEnumerable<(DateTime, string)> packets) => this.packets = packets;

            public event EventHandler<MetadataEventArgs> OnMetadata;

            public SearchedRangeCollection SearchedRanges { get; } = new SearchedRangeCollection();

            public Task<SearchedRangeCollection> StartAsync(SearchParameters searchParameters, CancellationToken ct = default)
            {
                var device = searchParameters.DeviceParameters.Single();
                foreach (var packet in packets)
                {
                    OnMetadata?.Invoke(this, new MetadataEventArgs(packet.Time, device.Device, packet.Xml, searchParameters.Cookie));
                }

                SearchedRanges[device.DeviceId] = device.TimeRanges;
                return Task.FromResult(SearchedRanges);
            }
        }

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
            var packets = new[]
            {
                (start, Packet("tns1:LicensePlate/Read", "Gate 1", ("Plate", "ABC123"), ("Speed", "42.5"))),
                (start.AddSeconds(1), Packet("tns1:LicensePlate/Read", "Gate 1", ("Plate", "XYZ789"), ("Speed", "42"))),
                (start.AddSeconds(2), Packet("tns1:LicensePlate/Read", "Gate 1", ("Plate", "abc123"), ("Speed", "80"))),
                (start.AddSeconds(3), Packet("tns1:VideoSource/Motion", "Gate 1", ("State", "true"))),
                (start.AddSeconds(4), "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\"><tt:Event>"),
            };
            var device = new Item(new FQID(null, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Metadata), "Gate camera metadata");
            var searcher = new EventSearcher(new PacketReader(packets));
            searcher.EventRules.Add(new EventRule("plates", "tns1:LicensePlate/Read",
                sourceConditions: new[] { new StringCondition("Camera", "gate", partialMatch: true, ignoreCase: true) },
                dataConditions: new ICondition[] { new StringCondition("Plate", "ABC"), new NumericCondition("Speed", 40, 50) }));
            searcher.EventRules.Add(new EventRule("fast", "tns1:LicensePlate/Read",
                dataConditions: new[] { new NumericCondition("Speed", 70, double.MaxValue) }));
            var matches = new List<MatchEventArgs>();
            searcher.OnMatch += (s, e) => matches.Add(e);

            var report = await searcher.StartAsync(new SearchParameters(new List<Item> { device }, new TimeRange(start, start.AddMinutes(1)), true));

            Assert.Equal(new[] { "plates", "fast" }, matches.Select(m => m.MatchedRule.Name));
            Assert.Equal("ABC123", matches[0].SimpleItems.Single(i => i.Name == "Plate").Value);
            var deviceReport = report.DeviceReports[new DeviceId(device)];
            Assert.Equal(2, deviceReport.MatchCount);
            Assert.Equal(4, deviceReport.EventCount);
            Assert.Equal(1, searcher.MetadataContents[new DeviceId(device)].ErrorCount);
        }
    }
}
