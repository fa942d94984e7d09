/*
 * Runs a metadata search and turns the parsed events into match notifications. Raw metadata from
 * the reader is parsed, and each parsed simple event is checked against EventRules. Each hit
 * raises OnMatch and increments the device's match count. MetadataContents and the search report
 * are rebuilt at the start of every StartAsync call and read by the reader callbacks. Once the
 * reader finishes, their totals are copied into the returned SearchReport.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Metadata.Source;
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Metadata.EventSearch
{
    public class EventSearcher
    {
        public virtual IList<EventRule> EventRules { get; set; } = new List<EventRule>();

        public Dictionary<DeviceId, MetadataContent> MetadataContents { get; private set; } = new Dictionary<DeviceId, MetadataContent>();

        /// <summary>
        /// Wires reader metadata into the parser and parser events into HandleSimpleEvent.
        /// Everything after this is driven by the events.
        /// </summary>
        public EventSearcher(IMetadataReader metadataReader)
        {
            metadataParser = new MetadataParser();
            metadataParser.OnSimpleEvent += MetadataParser_OnSimpleEvent;
            this.metadataReader = metadataReader;
            metadataReader.OnMetadata += MetadataReader_OnMetadata;
        }

        public virtual event MatchEventHandler OnMatch;

        public virtual async Task<SearchReport> StartAsync(SearchParameters searchParameters, CancellationToken ct = default)
        {
            // Devices are de-duplicated by DeviceId, and the first parameter entry for each id
            // supplies the Device.
            var deviceList = searchParameters.DeviceParameters.GroupBy(p => p.DeviceId).Select(g => g.First())
                .Select(p => p.Device);

            // Both maps are reset before reading starts, because metadata callbacks fill them
            // while the reader runs.
            MetadataContents = deviceList.ToDictionary(d => new DeviceId(d), d => new MetadataContent());
            searchReport = new SearchReport(deviceList);

            SearchedRangeCollection searchedRanges = await metadataReader.StartAsync(searchParameters, ct);
            // Ranges for devices the report does not know are ignored.
            foreach (KeyValuePair<DeviceId, TimeRangeCollection> pair in searchedRanges)
            {
                DeviceId deviceId = pair.Key;
                if (searchReport.DeviceReports.ContainsKey(deviceId))
                {
                    searchReport.DeviceReports[deviceId].SearchedRanges = pair.Value;
                }
            }

            // MetadataContents keys come from the same device list as the report, so each one has
            // a device report.
            foreach (KeyValuePair<DeviceId, MetadataContent> pair in MetadataContents)
            {
                searchReport.DeviceReports[pair.Key].EventCount = pair.Value.EventCount;
                searchReport.DeviceReports[pair.Key].FoundAnalytics = pair.Value.AnalyticsFrameCount > 0;

                // Parse errors are only logged, with the count and the last error. They do not
                // fail the search.
                if (pair.Value.ErrorCount > 0)
                {
                    string deviceName = searchReport.DeviceReports[pair.Key].DeviceName;
                    Log.Warn($"Parse errors ({pair.Value.ErrorCount}) "+
                             $"occurred for {deviceName}: {pair.Value.LastError}");
                }
            }

            return searchReport;
        }

        protected virtual void HandleSimpleEvent(SimpleEvent simpleEvent, VideoOS.Platform.Item source, object cookie)
        {
            // With no rules, every event is reported with a null matched rule.
            if (!EventRules.Any())
            {
                SendMatch(simpleEvent, source, null, cookie);
                return;
            }

            // One event can match several rules, and each match is reported separately.
            foreach (EventRule eventRule in EventRules)
            {
                if (eventRule.Match(simpleEvent, new DeviceId(source.FQID)))
                {
                    SendMatch(simpleEvent, source, eventRule, cookie);
                }
            }
        }

        protected void SendMatch(SimpleEvent simpleEvent, VideoOS.Platform.Item source, EventRule matchedRule, object cookie, long? id = null)
        {
            // Counts the match against the device of the source item, whether or not any handler
            // is attached.
            searchReport.DeviceReports[new DeviceId(source)].MatchCount++;

            // Null Data or Source become empty lists, so handlers always receive non-null item
            // lists.
            OnMatch?.Invoke(this,
                new MatchEventArgs(id, simpleEvent.DeviceUtcTime, source, simpleEvent.Topic, simpleEvent.Data?.Items ?? new List<SimpleItem>(),
                    simpleEvent.Source?.Items ?? new List<SimpleItem>(), matchedRule, cookie));
        }

        [Localizable(false)]
        void MetadataReader_OnMetadata(object sender, MetadataEventArgs e)
        {
            // Each packet is parsed even for unknown devices, but only devices in the current
            // search have their content added to the running total with +=.
            MetadataContent content = metadataParser.Parse(e.Data, e.VmsUtcTime, e.Device, e.Cookie);

            DeviceId deviceId = new DeviceId(e.Device);
            if (MetadataContents.ContainsKey(deviceId))
            {
                MetadataContents[deviceId] += content;
            }
        }

        void MetadataParser_OnSimpleEvent(object sender, SimpleEventDataEventArgs e)
        {
            HandleSimpleEvent(e.SimpleEvent, e.Device, e.Cookie);
        }
        SearchReport searchReport;
        readonly MetadataParser metadataParser;
        readonly IMetadataReader metadataReader;
    }
}
