/*
 * Turns a stream of analytics metadata packets into finished video objects for a search and
 * tallies per-device results in a search report. StartAsync resets all per-search state and then
 * awaits the metadata reader, whose OnMetadata callbacks run the parser. The parser's
 * frame-object, object-tree and consolidated-track events feed the shared frame cache and
 * parent/child maps. An object is completed when the reader moves more than ten minutes past its
 * newest frame, when an ascending-order tree lists it for deletion, or when the search ends.
 * Completed top-level objects are raised through OnObjectsFound together with any child objects
 * collected beneath them.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Metadata.Analytics;
using Telvonex.OptimizerCommon.Metadata.Source;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    /// <summary>
    /// Holds per-search state in instance fields, so one instance serves a single search at a time;
    /// StartAsync clears that state before reading.
    /// </summary>
    public class VideoObjectReader : IVideoObjectSource
    {
        /// <summary>
        /// Parses raw packets and raises the frame-object, object-tree and consolidated-track
        /// events handled below.
        /// </summary>
        private readonly MetadataParser metadataParser;
        private readonly IMetadataReader metadataReader;
        private readonly ConsolidatedMetadataParser consolidatedMetadataParser;
        /// <summary>
        /// Chooses how time windows, completion checks and the first/last frame of an object are
        /// worked out; set from the search parameters in StartAsync.
        /// </summary>
        private bool isAscendingOrder = default;
        /// <summary>
        /// Frames of every object still being tracked, keyed by device, object id and source, in
        /// the order the reader delivered them (time order when ascending, reverse time order when
        /// descending).
        /// </summary>
        private readonly FrameCache frameCache = new FrameCache();
        /// <summary>
        /// Finished child objects parked under their parent's id until the parent completes and
        /// takes them; anything left at the end of a search is reported as an orphan.
        /// </summary>
        private readonly MultiMap<SourceObjectId, VideoObject> childObjectCache = new MultiMap<SourceObjectId, VideoObject>();
        /// <summary>
        /// Records each parent id to child id link as frames arrive, so completing a parent can
        /// complete its children first.
        /// </summary>
        private readonly MultiMap<SourceObjectId, SourceObjectId> parentToChildrenMap = new MultiMap<SourceObjectId, SourceObjectId>();
        /// <summary>
        /// Replaced on every StartAsync; its DeviceReports keys decide which devices' packets and
        /// objects are processed.
        /// </summary>
        private SearchReport searchReport = new SearchReport();
        private Dictionary<DeviceId, MetadataContent> metadataContent = new Dictionary<DeviceId, MetadataContent>();
        /// <summary>
        /// Time windows per device that actually held analytics data, copied into the report as
        /// DataRanges.
        /// </summary>
        private Dictionary<DeviceId, TimeRangeCollection> dataRanges = new Dictionary<DeviceId, TimeRangeCollection>();

        /// <summary>
        /// Raised for completed top-level objects, for leftover orphan children at the end of a
        /// search and for consolidated-track batches; the event args carry the search cookie.
        /// </summary>
        public event EventHandler<VideoObjectsFoundEventArgs> OnObjectsFound = default;

        public VideoObjectReader(IMetadataReader metadataReader)
        {
            this.metadataReader = metadataReader;
            // Subscribed once for the reader's lifetime; packets reach MetadataReader_OnMetadata
            // while metadataReader.StartAsync is running.
            metadataReader.OnMetadata += MetadataReader_OnMetadata;

            consolidatedMetadataParser = new ConsolidatedMetadataParser();

            metadataParser = new MetadataParser();
            // These handlers run synchronously inside metadataParser.Parse, so the caches are
            // already up to date when Parse returns.
            metadataParser.OnVideoFrameObject += MetadataParser_OnVideoFrameObject;
            metadataParser.OnVideoObjectTree += MetadataParser_OnVideoObjectTree;
            metadataParser.OnConsolidatedMetadataTracks += MetadataParser_OnConsolidatedMetadataTracks;
        }

        public async Task<SearchReport> StartAsync(SearchParameters searchParameters, CancellationToken ct = default)
        {
            // Resets per-device content counters and data ranges before the reader starts, because
            // callbacks begin arriving as soon as it is awaited.
            metadataContent = searchParameters.DeviceParameters.ToDictionary(p => p.DeviceId, d => new MetadataContent());
            dataRanges = searchParameters.DeviceParameters.ToDictionary(p => p.DeviceId, d => new TimeRangeCollection());
            searchReport = new SearchReport(
                from d in searchParameters.DeviceParameters
                select d.Device);
            // Cleared so objects left over from an earlier search cannot leak into this one.
            frameCache.Clear();
            childObjectCache.Clear();
            parentToChildrenMap.Clear();
            isAscendingOrder = searchParameters.AscendingOrder;

            // Packets are handled through OnMetadata during this await; readRanges holds what the
            // reader covered for each device.
            SearchedRangeCollection readRanges = await metadataReader.StartAsync(searchParameters, ct);
            // Objects that were not completed while reading (no ten-minute gap and no delete list)
            // are finished here once all data has been read.
            foreach (KeyValuePair<SourceObjectId, List<Metadata.Analytics.FrameObject>> frameObject in frameCache)
            {
                HandleCompleteObject(frameObject.Key, searchParameters.Cookie);
            }

            // Children whose parent never completed are still in the cache; they are raised as one
            // batch so they are not lost.
            if (childObjectCache.Count > 0)
            {
                Log.Warn($"Orphan child objects found ({childObjectCache.Count})");
                OnObjectsFound?.Invoke(this, new VideoObjectsFoundEventArgs(childObjectCache.GetAllValues(), searchParameters.Cookie));
                childObjectCache.Clear();
            }

            // Parse errors are counted per device in MetadataContent; only a count and the last
            // message are logged, not every error.
            foreach (KeyValuePair<DeviceId, MetadataContent> content in metadataContent)
            {
                if (content.Value.ErrorCount > 0)
                {
                    string deviceName = searchReport.DeviceReports[content.Key].DeviceName;
                    Log.Warn($"Parse errors ({content.Value.ErrorCount}) " +
                        $"occurred for {deviceName}: {content.Value.LastError}");
                }
            }
            LogReadMetadataContent(metadataContent);
            // Runs last so the report picks up the data ranges gathered during the read.
            UpdateReport(readRanges);

            return searchReport;
        }

        /// <summary>
        /// Can be called while a search is running to get a report built from the reader's current
        /// searched ranges.
        /// </summary>
        public SearchReport GetReport()
        {
            UpdateReport(metadataReader.SearchedRanges);
            return searchReport;
        }

        /// <summary>
        /// Packets from devices outside the current report are ignored; only devices named in the
        /// search parameters are parsed.
        /// </summary>
        private void MetadataReader_OnMetadata(object sender, MetadataEventArgs e)
        {
            DeviceId deviceId = new DeviceId(e.Device);
            if (searchReport.DeviceReports.ContainsKey(deviceId))
            {
                MetadataContent content = metadataParser.Parse(e.Data, e.VmsUtcTime, e.Device, e.Cookie);
                if (content.AnalyticsFrameCount > 0)
                {
                    // Only frame-bearing packets advance the completion check, so objects on this
                    // device whose newest frame is more than ten minutes behind this packet are
                    // finished now.
                    CleanUpOldObjects(deviceId, e.VmsUtcTime, e.Cookie);
                    // Marks a ten-second data window in the reading direction; for a frame at
                    // 12:00:00 that is 12:00:00 to 12:00:10 ascending, or 11:59:50 to 12:00:00
                    // descending.
                    dataRanges[deviceId].Add(isAscendingOrder ? new TimeRange(e.VmsUtcTime, e.VmsUtcTime.AddSeconds(10)) : new TimeRange(e.VmsUtcTime.AddSeconds(-10), e.VmsUtcTime));
                }
                if (content.AnalyticsExtensionCount > 0)
                {
                    // Extension packets mark a wider seventy-second window, built the same way.
                    dataRanges[deviceId].Add(isAscendingOrder ? new TimeRange(e.VmsUtcTime, e.VmsUtcTime.AddSeconds(70)) : new TimeRange(e.VmsUtcTime.AddSeconds(-70), e.VmsUtcTime));
                }
                // Accumulates counts into the device's totals through MetadataContent's +
                // operator; the totals are used for the error log and the debug summary.
                metadataContent[deviceId] += content;
            }
        }

        [Localizable(false)]
        private void LogReadMetadataContent(Dictionary<DeviceId, MetadataContent> metadataContent)
        {
            // Counts devices that received at least one packet, compared with all devices in the
            // search.
            int devices = metadataContent.Count(c => c.Value.PacketCount > 0);
            int frames = metadataContent.Sum(c => c.Value.AnalyticsFrameCount);
            int extensions = metadataContent.Sum(c => c.Value.AnalyticsExtensionCount);
            int events = metadataContent.Sum(c => c.Value.EventCount);
            int ptz = metadataContent.Sum(c => c.Value.PtzStreamCount);
            // Percentages below are shares of this total; with frames 30, extensions 10 and no
            // events or PTZ, total is 40 and frames show 75% and extensions 25%.
            int total = frames + extensions + events + ptz;
            int packets = metadataContent.Sum(c => c.Value.PacketCount);
            int deviceCount = metadataContent.Count;
            // Zero guards keep an empty search from dividing by zero; percentages then show as 0.
            double devicesPercentage = deviceCount == 0 ? 0 : devices * 100d / deviceCount;
            double framesPercentage = total == 0 ? 0 : frames * 100d / total;
            double extensionsPercentage = total == 0 ? 0 : extensions * 100d / total;
            double eventsPercentage = total == 0 ? 0 : events * 100d / total;
            double ptzPercentage = total == 0 ? 0 : ptz * 100d / total;
            Log.Debug($"Read metadata content. " +
                $"Devices: {devices} ({devicesPercentage:f0}%), " +
                $"Frames: {frames} ({framesPercentage:f0}%), " +
                $"Extensions: {extensions} ({extensionsPercentage:f0}%), " +
                $"Events: {events} ({eventsPercentage:f0}%), " +
                $"PTZ: {ptz} ({ptzPercentage:f0}%), " +
                $"Total: {total} (packets: {packets})");
        }

        /// <summary>
        /// Overwrites each reported device's searched and data ranges; devices in searchedRanges
        /// but not in the report are skipped.
        /// </summary>
        private void UpdateReport(SearchedRangeCollection searchedRanges)
        {
            foreach (var range in searchedRanges)
            {
                DeviceId deviceId = range.Key;
                if (searchReport.DeviceReports.ContainsKey(deviceId))
                {
                    searchReport.DeviceReports[deviceId].SearchedRanges = range.Value;
                    // Relies on dataRanges having the same device keys as the report, since both
                    // are built from the same DeviceParameters in StartAsync.
                    searchReport.DeviceReports[deviceId].DataRanges = dataRanges[deviceId];
                }
            }
        }

        /// <summary>
        /// Adds one frame of an object to the cache and records its parent link; the object is not
        /// finished here.
        /// </summary>
        private void HandleNewFrameObject(Metadata.Analytics.FrameObject frameObject, Item device, string source)
        {
            DeviceId deviceId = new DeviceId(device);
            SourceObjectId sourceObjectId = new SourceObjectId(deviceId, frameObject.ObjectId, source);
            // Links are stored under the parent's id for the same device and source, so a parent
            // only claims children from its own stream.
            if (frameObject.HasParent)
            {
                SourceObjectId sourceParentObjectId = new SourceObjectId(deviceId, frameObject.ParentId, source);
                // The link is added once for every frame that carries a parent, so the map can
                // hold the same child id more than once; completing a child twice finds nothing in
                // the cache the second time.
                parentToChildrenMap.Add(sourceParentObjectId, sourceObjectId);
            }

            if (frameCache.ContainsKey(sourceObjectId))
            {
                // A frame with a timestamp already cached for this object is dropped, so a
                // repeated packet does not add a duplicate point.
                if (!frameCache[sourceObjectId].Any(f => f.VmsUtcTime == frameObject.VmsUtcTime))
                {
                    frameCache[sourceObjectId].Add(frameObject);
                }
            }
            else
            {
                frameCache[sourceObjectId] = new List<Metadata.Analytics.FrameObject> { frameObject };
            }
        }

        /// <summary>
        /// Finishes this device's objects that have gone more than ten minutes without a frame in
        /// the reading direction.
        /// </summary>
        private void CleanUpOldObjects(DeviceId deviceId, DateTime vmsUtcTime, object cookie)
        {
            IEnumerable<SourceObjectId> completeObjects;
            if (isAscendingOrder)
            {
                // Ascending: Last() is the newest frame, so a packet at 12:15 completes an object
                // last seen at 12:04 (11 minutes apart).
                completeObjects = frameCache
                    .Where(f => f.Key.DeviceId == deviceId)
                    .Where(f => vmsUtcTime - f.Value.Last().VmsUtcTime > TimeSpan.FromMinutes(10))
                    .Select(k => k.Key);
            }
            else
            {
                // Descending: Last() is the earliest frame seen so far, and the object completes
                // once the current packet is more than ten minutes before it.
                completeObjects = frameCache
                    .Where(f => f.Key.DeviceId == deviceId)
                    .Where(f => vmsUtcTime - f.Value.Last().VmsUtcTime < TimeSpan.FromMinutes(-10))
                    .Select(k => k.Key);
            }
            // ToList takes a snapshot of the ids before HandleCompleteObject removes entries from
            // frameCache.
            completeObjects
                .ToList()
                .ForEach(id => HandleCompleteObject(id, cookie));
        }

        /// <summary>
        /// Handles explicit delete lists from the object tree, which complete the listed objects at
        /// once.
        /// </summary>
        private void HandleObjectTree(Metadata.Analytics.ObjectTree objectTree, Item device, string source, object cookie)
        {
            if (!isAscendingOrder)
            {
                /// Relies on IMetadataStore.ReadSequence() returning metadata in descending time order.
                return;
            }
            // The delete list's ids are copied into a local list first, and each is then completed
            // as an object of this device and source.
            var deleteList = new List<ObjectId>();
            foreach (var objectId in objectTree.DeleteList)
            {
                deleteList.Add(objectId);
            }
            foreach (var objectId in deleteList)
            {
                HandleCompleteObject(new SourceObjectId(new DeviceId(device), objectId.Id, source), cookie);
            }
        }

        /// <summary>
        /// Completes an object recursively: children are finished first so their VideoObjects are
        /// in childObjectCache when the parent collects them.
        /// </summary>
        private void HandleCompleteObject(SourceObjectId sourceObjectId, object cookie)
        {
            parentToChildrenMap.GetValues(sourceObjectId)
                .ToList()
                .ForEach(c => HandleCompleteObject(c, cookie));
            // Ids with no cached frames are ignored, so an id from a delete list or parent map
            // that was already completed does nothing.
            if (frameCache.ContainsKey(sourceObjectId))
            {
                // The device must be in the report; frames only reach the cache for devices the
                // report contains, because packets from other devices are never parsed.
                DeviceReport deviceReport = searchReport.DeviceReports[sourceObjectId.DeviceId];
                ++deviceReport.ObjectCount;
                if (frameCache.TryRemove(sourceObjectId, out List<Metadata.Analytics.FrameObject> objectFrames))
                {
                    VideoObject videoObject = CreateVideoObject(
                        sourceObjectId,
                        objectFrames,
                        childObjectCache.GetAndRemove(sourceObjectId).ToList(),
                        out ObjectAttribute objectAttributes);

                    deviceReport.DetectedObjectAttributes |= objectAttributes;
                    // Only top-level objects are raised; a child waits under its parent id until
                    // the parent completes, or until the end of the search.
                    if (videoObject.ParentId == null)
                    {
                        OnObjectsFound?.Invoke(this, new VideoObjectsFoundEventArgs(videoObject, cookie));
                    }
                    else
                    {
                        childObjectCache.Add(videoObject.ParentId, videoObject);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one VideoObject from its frames by voting on class, vehicle type and colors, and
        /// by tracking position, distance and speed; objectFrames must not be empty.
        /// </summary>
        private VideoObject CreateVideoObject(SourceObjectId id, List<Metadata.Analytics.FrameObject> objectFrames, List<VideoObject> children, out ObjectAttribute objectAttributes)
        {
            objectAttributes = ObjectAttribute.None;
            TypeCollection<ClassType> classTypeCollection = new TypeCollection<ClassType>();
            TypeCollection<ObjectType> objectTypeCollection = new TypeCollection<ObjectType>();
            TypeCollection<VehicleType> vehicleTypeCollection = new TypeCollection<VehicleType>();
            TypeCollection<KnownColor> objectColorTypeCollection = new TypeCollection<KnownColor>();
            TypeCollection<KnownColor> clothingTopColorTypeCollection = new TypeCollection<KnownColor>();
            TypeCollection<KnownColor> clothingBottomColorTypeCollection = new TypeCollection<KnownColor>();
            List<double> speeds = new List<double>();
            LicensePlateInfo videoObjectLicensePlateInfo = null;

            // Frames are stored in reading order, so when descending the earliest frame is the
            // last one in the list.
            DateTime firstVmsTime = isAscendingOrder ? objectFrames.First().VmsUtcTime : objectFrames.Last().VmsUtcTime;
            DateTime lastVmsTime = isAscendingOrder ? objectFrames.Last().VmsUtcTime : objectFrames.First().VmsUtcTime;

            Sequence<Rectangle> videoObjectBoundingBoxes = new Sequence<Rectangle>(firstVmsTime);
            float distanceTraveled = 0f;
            float maxArea = 0f;
            DateTime videoObjectBestGuessTime = default;
            // The first frame's transformation is used to convert every frame's bounding box.
            Transformation transformation = objectFrames.First().Transformation;
            Rectangle firstRectangle = VideoObjectHelper.CreateRectangle(objectFrames.First().Appearance.Shape.BoundingBox, transformation);
            // The path starts as a zero-size rectangle at the first center of gravity and grows to
            // enclose every later center.
            Rectangle videoObjectPath = new Rectangle
            {
                Left = firstRectangle.CenterOfGravity.X,
                Right = firstRectangle.CenterOfGravity.X,
                Top = firstRectangle.CenterOfGravity.Y,
                Bottom = firstRectangle.CenterOfGravity.Y
            };
            Point previousPosition = default;
            SourceObjectId parentId = default;
            foreach (var frameObject in objectFrames)
            {
                // The parent is taken from the first frame that has one; later frames cannot
                // change it.
                if (frameObject.HasParent && parentId == null)
                {
                    parentId = new SourceObjectId(id.DeviceId, frameObject.ParentId, id.Source);
                }
                Rectangle boundingBox = VideoObjectHelper.CreateRectangle(frameObject.Appearance.Shape.BoundingBox, transformation);
                Class objectClass = frameObject.Appearance?.Class;
                if (objectClass != null)
                {
                    // An ObjectType name takes precedence for this frame; the ClassCandidate is
                    // only counted when no ObjectType is present, and a missing likelihood counts
                    // as 1.
                    if(objectClass.Type is StringLikelihood<ObjectType> newObjectTypeDescriptor)
                    {
                        objectTypeCollection.Add(newObjectTypeDescriptor.Name, newObjectTypeDescriptor.Likelihood);
                    }
                    else if(objectClass.ClassCandidate?.ClassType != null)
                    {
                        classTypeCollection.Add(objectClass.ClassCandidate.ClassType, objectClass.ClassCandidate?.Likelihood ?? 1);
                    }
                }
                VehicleInfo vehicleInfo = frameObject.Appearance?.VehicleInfo;
                if (vehicleInfo != null && vehicleInfo.Type?.Name != null)
                {
                    vehicleTypeCollection.Add(vehicleInfo.Type.Name, vehicleInfo.Type?.Likelihood ?? 1);
                }
                // Each color source only adds one vote per frame, from its first color cluster.
                TryAddAnalyticsColorToKnownColorCollection(objectColorTypeCollection, frameObject.Appearance?.Color);
                TryAddAnalyticsColorToKnownColorCollection(clothingTopColorTypeCollection, frameObject.Appearance?.HumanBody?.Clothing?.Tops?.Color);
                TryAddAnalyticsColorToKnownColorCollection(clothingBottomColorTypeCollection, frameObject.Appearance?.HumanBody?.Clothing?.Bottoms?.Color);
                if (frameObject.Behaviour?.Speed is double frameSpeed)
                {
                    speeds.Add(frameSpeed);
                }

                if (frameObject.Appearance?.LicensePlateInfo != null)
                {
                    // Ascending keeps overwriting, so the plate from the latest frame wins;
                    // descending keeps the first plate found in the list, which is also the latest
                    // frame.
                    if(isAscendingOrder || videoObjectLicensePlateInfo == null)
                    {
                        videoObjectLicensePlateInfo
                            = new LicensePlateInfo(frameObject.Appearance.LicensePlateInfo.PlateNumber, frameObject.Appearance.LicensePlateInfo.CountryCode);
                    }
                }

                // Distance is the sum of center-to-center steps between consecutive frames in list
                // order.
                if (previousPosition != null)
                {
                    distanceTraveled += VideoObjectHelper.CalculateDistance(
                        previousPosition, boundingBox.CenterOfGravity);
                }
                previousPosition = boundingBox.CenterOfGravity;
                videoObjectBoundingBoxes.Add(frameObject.VmsUtcTime, boundingBox);

                if (boundingBox.CenterOfGravity.X < videoObjectPath.Left)
                {
                    videoObjectPath.Left = boundingBox.CenterOfGravity.X;
                }
                if (boundingBox.CenterOfGravity.Y < videoObjectPath.Top)
                {
                    videoObjectPath.Top = boundingBox.CenterOfGravity.Y;
                }
                if (boundingBox.CenterOfGravity.X > videoObjectPath.Right)
                {
                    videoObjectPath.Right = boundingBox.CenterOfGravity.X;
                }
                if (boundingBox.CenterOfGravity.Y > videoObjectPath.Bottom)
                {
                    videoObjectPath.Bottom = boundingBox.CenterOfGravity.Y;
                }

                // Frames in the final second of the object are left out of the best-guess choice;
                // with lastVmsTime 12:00:10, a frame at 12:00:09.5 is not considered.
                if (frameObject.VmsUtcTime < lastVmsTime.AddSeconds(-1))
                {
                    // The best-guess time is the frame with the largest bounding-box area among
                    // the remaining frames.
                    float area = boundingBox.Width * boundingBox.Height;
                    if (area > maxArea)
                    {
                        maxArea = area;
                        videoObjectBestGuessTime = frameObject.VmsUtcTime;
                    }
                }
            }
            // Ticks of zero means no frame qualified (for example, an object shorter than a
            // second), so the first time is used instead.
            if (videoObjectBestGuessTime.Ticks == 0L)
            {
                videoObjectBestGuessTime = firstVmsTime;
            }

            ObjectTrackingInfo objectTrackingInfo = new ObjectTrackingInfo(videoObjectPath, distanceTraveled, videoObjectBoundingBoxes);

            // Also adds VehicleType and ObjectType flags to objectAttributes when those votes
            // exist.
            ObjectClassType objectClassType = GetBestGuessObjectClassType(vehicleTypeCollection, objectTypeCollection, classTypeCollection, ref objectAttributes);
            List<ColorDescriptor> colors = null;
            // The object's own color takes priority; clothing colors are only used when no object
            // color other than Unknown was voted.
            if (objectColorTypeCollection.Any(t => t != KnownColor.Unknown))
            {
                // Case where we have entries in the objectColorTypeCollection
                objectAttributes |= ObjectAttribute.Color;
                colors = new List<ColorDescriptor>
                {
                    new ColorDescriptor(
                        new SafeEnum<KnownColor>(
                            objectColorTypeCollection.GetBestGuess(out double likelihood)))
                };
            }
            else if (clothingTopColorTypeCollection.Any(t => t != KnownColor.Unknown)
                  || clothingBottomColorTypeCollection.Any(t => t != KnownColor.Unknown))
            {
                // Case where we don't have entries for objectColorTypeCollection
                // but there are entries for either clothingTopColorTypeCollection and/or clothingBottomColorTypeCollection
                objectAttributes |= ObjectAttribute.ClothingColor;
                // Gives two descriptors, top first and bottom second; a side with no votes still
                // takes whatever its best guess returns.
                colors = new List<ColorDescriptor>
                {
                    new ColorDescriptor(
                        new SafeEnum<KnownColor>(
                            clothingTopColorTypeCollection.GetBestGuess(out double likelihood))),
                    new ColorDescriptor(
                        new SafeEnum<KnownColor>(
                            clothingBottomColorTypeCollection.GetBestGuess(out double bottomLikelihood))),
                };
            }
            AbsoluteMovement ObjectRelativeSpeed = null;
            // Speed is only set when at least one frame reported one; the Measurement is built
            // from all collected values.
            if (speeds.Any())
            {
                ObjectRelativeSpeed = new AbsoluteMovement(new Measurement(speeds));
            }
            return new VideoObject(
                id,
                parentId,
                children,
                firstVmsTime,
                lastVmsTime,
                videoObjectBestGuessTime,
                new SafeEnum<ObjectClassType>(objectClassType),
                objectTrackingInfo,
                colors,
                ObjectRelativeSpeed,
                videoObjectLicensePlateInfo);
        }

        /// <summary>
        /// Combines the vehicle-type vote with the object-type or class-type vote and returns the
        /// more likely one.
        /// </summary>
        private ObjectClassType GetBestGuessObjectClassType(
            TypeCollection<VehicleType> vehicleTypeCollection,
            TypeCollection<ObjectType> objectTypeCollection,
            TypeCollection<ClassType> classTypeCollection,
            ref ObjectAttribute objectAttributes)
        {
            ObjectClassType videoObjectClassType = ObjectClassType.Unknown;
            ObjectClassType videoObjectClassTypeFromObjectType = ObjectClassType.Unknown;
            double vehicleTypeLikelihood = 0;
            double objectTypeLikelihood = 0;
            if (vehicleTypeCollection.Any(t => t != VehicleType.Unknown))
            {
                // Case where we have entries in the vehicleTypeCollection
                objectAttributes |= ObjectAttribute.VehicleType;
                videoObjectClassType = GetObjectClassTypeFromVehicleTypeCollection(vehicleTypeCollection, out vehicleTypeLikelihood);
            }
            // ObjectType votes are preferred; class-type votes are only used when no ObjectType
            // other than Unknown was seen.
            if (objectTypeCollection.Any(t => t != ObjectType.Unknown))
            {
                // Case where we have entries in the objectTypeCollection
                objectAttributes |= ObjectAttribute.ObjectType;
                videoObjectClassTypeFromObjectType = GetObjectClassTypeFromObjectTypeCollection(objectTypeCollection, out objectTypeLikelihood);
            }
            else if(classTypeCollection.Any(t => t != ClassType.Unknown))
            {
                // Case where we have entries in the classTypeCollection
                objectAttributes |= ObjectAttribute.ObjectType;
                videoObjectClassTypeFromObjectType = GetObjectClassTypeFromClassTypeCollection(classTypeCollection, out objectTypeLikelihood);
            }

            // If either side is Unknown, the other side is returned, which may itself be Unknown.
            if (videoObjectClassType == ObjectClassType.Unknown)
            {
                // Case where there are no entries for vehicleTypeCollection
                return videoObjectClassTypeFromObjectType;
            }
            if (videoObjectClassTypeFromObjectType == ObjectClassType.Unknown)
            {
                return videoObjectClassType;
            }
            // When both are known, a tie goes to the vehicle type; Car at 0.6 against Vehicle at
            // 0.8 returns Vehicle, while 0.7 against 0.7 returns Car.
            return vehicleTypeLikelihood < objectTypeLikelihood
                ? videoObjectClassTypeFromObjectType
                : videoObjectClassType;
        }

        /// <summary>
        /// Returns <see langword="true"/> if the <see cref="Metadata.Analytics.Color"/> <paramref name="colorDescriptor"/> Adds an <see cref="KnownColor"/>
        /// to the <see cref="KnownColor"/> type collection <paramref name="colorCollection"/>.
        /// </summary>
        /// <param name="colorCollection">The <see cref="KnownColor"/> type collection which stores the frequency for a given <see cref="KnownColor"/>.</param>
        /// <param name="colorDescriptor">The <see cref="Metadata.Analytics.Color"/> which is a potential color candidate for a given bounding box.</param>
        /// <returns><see langword="true"/> if the <see cref="Metadata.Analytics.Color"/> <paramref name="colorDescriptor"/> Adds an <see cref="KnownColor"/>, <see langword="false"/> otherwise.</returns>
        private bool TryAddAnalyticsColorToKnownColorCollection(TypeCollection<KnownColor> colorCollection, Metadata.Analytics.ColorDescriptor colorDescriptor)
        {
            // Only the first cluster of the descriptor is read, and the vote always has weight 1,
            // so colors are picked by frequency across frames.
            var color = colorDescriptor?.ColorClusters.FirstOrDefault()?.Color;
            if (color != null)
            {
                // Colors that map to KnownColor.Unknown are still added; callers later ignore
                // collections that hold only Unknown.
                colorCollection.Add(GetKnownColor(color), 1);
                return true;
            }
            return false;
        }

        private ObjectClassType GetObjectClassTypeFromClassTypeCollection(
            TypeCollection<ClassType> classTypeCollection,
            out double likelihood)
            => classTypeCollection.GetBestGuess(out likelihood) switch
            {
                ClassType.Animal => ObjectClassType.Animal,
                ClassType.Face => ObjectClassType.Face,
                ClassType.Human => ObjectClassType.Human,
                ClassType.Vehical => ObjectClassType.Vehicle,
                ClassType.Vehicle => ObjectClassType.Vehicle,
                ClassType.Other => ObjectClassType.Other,
                _ => ObjectClassType.Unknown,
            };

        private ObjectClassType GetObjectClassTypeFromObjectTypeCollection(
            TypeCollection<ObjectType> objectTypeCollection,
            out double likelihood)
            => objectTypeCollection.GetBestGuess(out likelihood) switch
            {
                ObjectType.Animal => ObjectClassType.Animal,
                ObjectType.HumanFace => ObjectClassType.Face,
                ObjectType.Human => ObjectClassType.Human,
                ObjectType.Vehicle => ObjectClassType.Vehicle,
                ObjectType.LicensePlate => ObjectClassType.LicensePlate,
                ObjectType.Bicycle => ObjectClassType.Bike,
                ObjectType.Bike => ObjectClassType.Bike,
                _ => ObjectClassType.Unknown,
            };

        /// <summary>
        /// Converts the <see cref="VehicleType"/> collection <paramref name="vehicleTypeCollection"/>, and returns the best matching <see cref="ObjectClassType"/>.
        /// </summary>
        /// <param name="vehicleTypeCollection">The <see cref="VehicleType"/> collection used to determine the best matching <see cref="ObjectClassType"/>..</param>
        /// <returns>A <see cref="ObjectClassType"/> representing the best matching object class type.</returns>
        private ObjectClassType GetObjectClassTypeFromVehicleTypeCollection(TypeCollection<VehicleType> vehicleTypeCollection, out double likelihood)
            => vehicleTypeCollection.GetBestGuess(out likelihood) switch
            {
                VehicleType.Bus => ObjectClassType.Bus,
                VehicleType.Car => ObjectClassType.Car,
                VehicleType.Truck => ObjectClassType.Truck,
                VehicleType.Bicycle => ObjectClassType.Bike,
                VehicleType.Motorcycle => ObjectClassType.Bike,
                VehicleType.Bike => ObjectClassType.Bike,
                _ => ObjectClassType.Unknown,
            };

        /// <summary>
        /// Determines if the <see cref="Metadata.Analytics.Color"/> <paramref name="color"/> is a <see cref="KnownColor"/>.
        /// </summary>
        /// <param name="color"><see cref="Metadata.Analytics.Color.X"/>, <see cref="Metadata.Analytics.Color.Y"/>, and <see cref="Metadata.Analytics.Color.Z"/> represent the first, second, and
        /// third values in an RGB hex code, where each value is between the integers 0 and 255, inclusively. For example, if <see cref="Metadata.Analytics.Color.X"/> = 255, <see cref="Metadata.Analytics.Color.Y"/> = 128,
        /// and <see cref="Metadata.Analytics.Color.Z"/> = 64, the corresponding color will be in RGB hex code (255, 128, 64).</param>
        /// <returns>The <see cref="Metadata.Analytics.Color"/> equivalent <see cref="KnownColor"/>,
        /// if one does not already exist, <see cref="KnownColor.Unknown"/> or <see cref="KnownColor.Gray"/> if the <see cref="Metadata.Analytics.Color"/> is closer to gray.</returns>
        private KnownColor GetKnownColor(Metadata.Analytics.Color color)
        {
            // Only exact RGB values are matched; a color one step away from any listed value falls
            // through to the gray check.
            switch (color.ToRgbHexValue())
            {
                case 0x000000:
                    return KnownColor.Black;
                case 0xFFFFFF:
                    return KnownColor.White;
                case 0xFF0000:
                    return KnownColor.Red;
                case 0x0000FF:
                    return KnownColor.Blue;
                case 0x008000:
                    return KnownColor.Green;
                case 0xFFFF00:
                    return KnownColor.Yellow;
                case 0xF5F5DC:
                    return KnownColor.Beige;
                default:
                    // Any remaining color with three equal components counts as Gray, so (128,
                    // 128, 128) is Gray while (128, 128, 129) is Unknown; pure black and white are
                    // caught by their own cases first.
                    if (color.X == color.Y && color.X == color.Z)
                    {
                        return KnownColor.Gray;
                    }
                    break;
            }
            return KnownColor.Unknown;
        }

        private void MetadataParser_OnVideoFrameObject(object sender, VideoFrameObjectEventArgs e)
        {
            HandleNewFrameObject(e.FrameObject, e.Device, e.Source);
        }

        private void MetadataParser_OnVideoObjectTree(object sender, VideoObjectTreeEventArgs e)
        {
            HandleObjectTree(e.ObjectTree, e.Device, e.Source, e.Cookie);
        }

        private void MetadataParser_OnConsolidatedMetadataTracks(object sender, TracksEventArgs e)
        {
            // Consolidated tracks arrive as ready-made objects and skip the frame cache and
            // completion logic.
            IEnumerable<VideoObject> consolidatedVideoObjects = consolidatedMetadataParser.Parse(e.AnalyticsObjectDescription, e.Device, out ObjectAttribute objectAttributes);
            if (consolidatedVideoObjects.Any())
            {
                DeviceId deviceId = new DeviceId(e.Device);
                // Devices outside the current report are dropped, matching the filtering in
                // MetadataReader_OnMetadata.
                if (searchReport.DeviceReports.ContainsKey(deviceId))
                {
                    DeviceReport deviceReport = searchReport.DeviceReports[deviceId];
                    ++deviceReport.ObjectCount;
                    deviceReport.DetectedObjectAttributes |= objectAttributes;
                    // Records that this device delivered consolidated objects and merges their
                    // attributes into the device report before the batch is raised with the
                    // packet's cookie.
                    deviceReport.HasConsolidatedMetadata = true;
                    OnObjectsFound?.Invoke(this, new VideoObjectsFoundEventArgs(consolidatedVideoObjects, e.Cookie));
                }
            }
        }

    }
}
