/*
 * Turns plate-recognition events into rule matches per device, picking how to treat each event by
 * its exact topic. Events of one type go straight to rule matching; the others are held in a
 * per-device look-ahead queue so that several events for the same car ID, or the same plate text,
 * end up as one match. StartAsync resets the queue and best-guess maps for each searched device,
 * runs the base search, then drains whatever is still queued unless cancelled. Live searches skip
 * the queue and send every event at once.
 */
using Telvonex.ApplicationTracking;
using Telvonex.OptimizerCommon.Metadata.Source;
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.EventSearch.Acap
{
    /// <summary>
    /// Keeps the event with its device and cookie so that a queued event can be sent later with the
    /// same arguments it arrived with.
    /// </summary>
    internal class EventQueueItem
    {
        public EventQueueItem(SimpleEvent simpleEvent, Item device, object cookie)
        {
            SimpleEvent = simpleEvent;
            Device = device;
            Cookie = cookie;
        }

        public SimpleEvent SimpleEvent { get; }

        public Item Device { get; }

        public object Cookie { get; }
    }

    public class LpvEventSearcher : EventSearcher
    {
        /// <summary>
        /// Per-device queue length above which the oldest items are resolved and sent, so events
        /// can merge only while both are within this window.
        /// </summary>
        public const int LookAheadBufferCount = 50;

        /// <summary>
        /// Topic prefix that marks an event as high confidence when choosing the best guess for a
        /// car ID.
        /// </summary>
        [Localizable(false)]
        private const string NewLprEventTopicRoot = "tnsaxis:CameraApplicationPlatform/LPR.";
        /// <summary>
        /// When true, QueueItem sends at once and nothing is queued.
        /// </summary>
        private readonly bool isLive;
        /// <summary>
        /// Topic-to-type table searched by GetAcap; the first entry with an equal topic wins.
        /// </summary>
        private readonly List<AcapDefinition> acapList;

        /// <summary>
        /// Works at both device level and server level
        /// </summary>
        private readonly ConcurrentDictionary<AcapType, byte> acapsFound = new ConcurrentDictionary<AcapType, byte>();

        /// <summary>
        /// Per device, maps a car ID to the event chosen to stand for that car; filled by
        /// UpdateBestGuesses and emptied entry by entry in DequeueEvent.
        /// </summary>
        private Dictionary<FQID, Dictionary<int, EventQueueItem>> bestGuesses = new Dictionary<FQID, Dictionary<int, EventQueueItem>>();
        /// <summary>
        /// Per-device FIFO of pending events; a device must be added in StartAsync first, because
        /// the indexer throws KeyNotFoundException for an unknown FQID.
        /// </summary>
        private ConcurrentDictionary<FQID, Queue<EventQueueItem>> eventQueue = new ConcurrentDictionary<FQID, Queue<EventQueueItem>>();

        public LpvEventSearcher(IMetadataReader metadataReader, bool isLive, List<AcapDefinition> acapList) : base(metadataReader)
        {
            this.acapList = acapList;
            this.isLive = isLive;
        }

        /// <summary>
        /// Returns a snapshot list; acapsFound is never cleared by StartAsync, so types keep adding
        /// up across searches.
        /// </summary>
        public IReadOnlyList<AcapType> AcapsFound => acapsFound.Keys.ToList();

        public override async Task<SearchReport> StartAsync(SearchParameters searchParameters, CancellationToken ct = default)
        {
            // Both maps must be reset and keyed for every device before the base search, since the
            // handlers below index them by device FQID.
            eventQueue.Clear();
            bestGuesses.Clear();
            foreach (Item device in searchParameters.DeviceParameters.Select(d => d.Device))
            {
                eventQueue[device.FQID] = new Queue<EventQueueItem>();
                bestGuesses[device.FQID] = new Dictionary<int, EventQueueItem>();
            }

            SearchReport searchReport = await base.StartAsync(searchParameters, ct);

            // On cancellation the queued events are dropped without being sent.
            if (!ct.IsCancellationRequested)
            {
                foreach (Item device in searchParameters.DeviceParameters.Select(d => d.Device))
                {
                    // Each DequeueEvent removes one item, so the loop ends; items resolve in
                    // arrival order.
                    while (eventQueue[device.FQID].Any())
                    {
                        DequeueEvent(device.FQID);
                    }
                }
            }

            return searchReport;
        }

        protected override void HandleSimpleEvent(SimpleEvent simpleEvent, Item source, object cookie)
        {
            EventQueueItem item = new EventQueueItem(simpleEvent, source, cookie);
            AcapType acapType = GetAcap(simpleEvent);
            if (acapType == AcapType.Unknown)
            {
                // This event should not be checked
                return;
            }

            // The type is recorded even when no rule later matches the event.
            acapsFound.TryAdd(acapType, 0);
            // -1 stands for an event without a usable carID.
            int carId = GetCarId(simpleEvent);

            switch (acapType)
            {
                // Events of this type are never queued or merged.
                case AcapType.Vaxtor:
                    SendIfMatch(item);
                    break;
                // With a car ID the event is merged with others for that car; without one it is
                // matched at once.
                case AcapType.Alpv:
                    if (carId > -1)
                    {
                        QueueItem(item, carId);
                    }
                    else
                    {
                        SendIfMatch(item);
                    }

                    break;
                // These types always go through QueueItem, even with carId -1, where they are kept
                // or dropped by plate text instead.
                case AcapType.FfGroup:
                case AcapType.FfGroupCammra:
                case AcapType.FfGroupCammraAi:
                    QueueItem(item, carId);
                    break;
            }
        }

        /// <summary>
        /// Offline only, queues the event for merging and keeps the queue at or below
        /// LookAheadBufferCount.
        /// </summary>
        private void QueueItem(EventQueueItem item, int carId)
        {
            if (isLive)
            {
                // Always send the event if doing a live search
                SendIfMatch(item);
                return;
            }

            SimpleEvent simpleEvent = item.SimpleEvent;
            FQID fqid = item.Device.FQID;
            string plateText = GetFfGroupLp(simpleEvent);
            bool hasCarId = carId > -1;
            bool hasPlateText = !string.IsNullOrEmpty(plateText);

            // Every event with a car ID is queued, and the best guess for that car is updated; the
            // queued item itself is not sent later.
            if (hasCarId)
            {
                eventQueue[fqid].Enqueue(item);
                UpdateBestGuesses(item, carId);
            }
            else if (hasPlateText && !IsLpInQueue(simpleEvent, fqid))
            {
                // Without a car ID, an event is kept only if it has plate text not already in the
                // queue; an empty or repeated plate is dropped and never sent.
                eventQueue[fqid].Enqueue(item);
            }

            // Example: when the 51st item arrives, the oldest one is resolved, leaving 50.
            while (eventQueue[fqid].Count > LookAheadBufferCount)
            {
                DequeueEvent(fqid);
            }
        }

        /// <summary>
        /// The first event for a car ID becomes its best guess. A low-confidence best guess is
        /// replaced by a high-confidence event or by a strictly later one; a high-confidence one is
        /// never replaced. Either way the best guess then gets the earlier of the two times.
        /// Example: low-confidence guess at t=2, high-confidence event at t=5: time is 2, the new
        /// event replaces it and its time is set to 2.
        /// </summary>
        private void UpdateBestGuesses(EventQueueItem queueItem, int carId)
        {
            FQID deviceFqid = queueItem.Device.FQID;
            var deviceBestGuesses = bestGuesses[deviceFqid];
            if (deviceBestGuesses.TryGetValue(carId, out EventQueueItem bestGuessItem))
            {
                DateTime time = queueItem.SimpleEvent.DeviceUtcTime < bestGuessItem.SimpleEvent.DeviceUtcTime ?
                    queueItem.SimpleEvent.DeviceUtcTime : bestGuessItem.SimpleEvent.DeviceUtcTime;
                bool itemIsLowConfidence = !bestGuessItem.SimpleEvent.Topic.StartsWith(NewLprEventTopicRoot);
                bool itemIsHighConfidence = queueItem.SimpleEvent.Topic.StartsWith(NewLprEventTopicRoot);
                bool itemHasUpdatedTime = queueItem.SimpleEvent.DeviceUtcTime != time;

                if (itemIsLowConfidence && (itemIsHighConfidence || itemHasUpdatedTime))
                {
                    deviceBestGuesses[carId] = queueItem;
                }

                // update the best guess's recognition time to be either the earliest recognition or a previous identification
                deviceBestGuesses[carId].SimpleEvent.DeviceUtcTime = time;
            }
            else
            {
                deviceBestGuesses[carId] = queueItem;
            }
        }

        /// <summary>
        /// A car-ID item is not sent itself; once no other queued item has its ID, the best guess
        /// for that ID is sent and removed. A plate-only item is sent only if no other queued item
        /// has the same plate text.
        /// </summary>
        private void DequeueEvent(FQID fqid)
        {
            EventQueueItem item = eventQueue[fqid].Dequeue();
            int firstId = GetCarId(item.SimpleEvent);
            if (firstId > -1)
            {
                if (!eventQueue[fqid].Any(e => GetCarId(e.SimpleEvent) == firstId))
                {
                    // Only use the best guess when there are no plate results in the queue
                    SendIfMatch(bestGuesses[fqid][firstId]);
                    // Removing the entry lets a car ID that reappears later start a new best
                    // guess.
                    bestGuesses[fqid].Remove(firstId);
                }
            }
            else
            {
                // The item has already left the queue, so only the remaining items are checked;
                // car-ID items with the same text also hold it back.
                if (!IsLpInQueue(item.SimpleEvent, fqid))
                {
                    // Use every result that do not have a matching plate in the queue 
                    SendIfMatch(item);
                }
            }
        }

        /// <summary>
        /// Tries the rules in order and sends at most one match per item, for the first rule that
        /// matches.
        /// </summary>
        private void SendIfMatch(EventQueueItem item)
        {
            foreach (EventRule rule in EventRules)
            {
                if (rule.Match(item.SimpleEvent, new DeviceId(item.Device)))
                {
                    // Only match with the default unique ID when the item doesnt have a carId
                    // We need unique ID when combine matching metadata in calling method
                    long? uniqueId = null;
                    int firstId = GetCarId(item.SimpleEvent);
                    if (firstId > -1)
                    {
                        // Combines the device hash code with the car ID, so events for the same
                        // device and car ID get the same uniqueId, while items without a car ID
                        // pass null.
                        uniqueId = (-1566858642L * -1521134295L + item.Device.GetHashCode()) * -1521134295L + firstId;
                    }

                    SendMatch(item.SimpleEvent, item.Device, rule, item.Cookie, uniqueId);
                    break;
                }
            }
        }

        /// <summary>
        /// Compares plate text with ordinal equality, so two events without a text item also count
        /// as equal.
        /// </summary>
        private bool IsLpInQueue(SimpleEvent item, FQID fqid)
        {
            return eventQueue[fqid].Any(e => GetFfGroupLp(e.SimpleEvent) == GetFfGroupLp(item));
        }

        /// <summary>
        /// Exact, case-sensitive topic comparison; a topic not found in acapList gives Unknown, and
        /// the event is ignored.
        /// </summary>
        private AcapType GetAcap(SimpleEvent simpleEvent)
        {
            return acapList.FirstOrDefault(a => a.EventTopic.Equals(simpleEvent.Topic))?.AcapType ?? AcapType.Unknown;
        }

        /// <summary>
        /// Reads the first data item named carID; a value that fails to parse is logged and yields
        /// -1, the same as a missing item.
        /// </summary>
        [Localizable(false)]
        private int GetCarId(SimpleEvent simpleEvent)
        {
            // For 5.50 FF group
            if (simpleEvent?.Data?.Items?.FirstOrDefault(i => i.Name == "carID") is SimpleItem item)
            {
                if (int.TryParse(item.Value, out int id))
                {
                    return id;
                }

                Tracker.Instance.TrackError("FF group carID could not be parsed: " + item.Value);
            }

            return -1;
        }

        /// <summary>
        /// Returns the value of the first item named text, or an empty string when there is none.
        /// </summary>
        [Localizable(false)]
        private string GetFfGroupLp(SimpleEvent ffGroupEvent)
        {
            if (ffGroupEvent?.Data?.Items?.FirstOrDefault(i => i.Name == "text") is SimpleItem item)
            {
                return item.Value;
            }

            return string.Empty;
        }
        /// <summary>
        /// Returns the value of the first item named plate, or an empty string when there is none.
        /// </summary>
        [Localizable(false)]
        private string GetVaxtorLp(SimpleEvent vaxtorEvent)
        {
            if (vaxtorEvent?.Data?.Items?.FirstOrDefault(i => i.Name == "plate") is SimpleItem item)
            {
                return item.Value;
            }

            return string.Empty;
        }
    }
}
