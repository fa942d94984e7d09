/*
 * Places and clears evidence locks on body-worn camera footage through the VMS server command
 * service over WCF. Each public method gets cached login settings for the master site and opens a
 * WCF client that is disposed when the call ends. It then maps the source to the device IDs of its
 * camera, microphone and metadata device. Creation first looks for a lock with exactly the same
 * span, so repeated calls for one recording add only one lock. All work is synchronous: the tasks
 * returned are already completed when the caller gets them.
 */
using Telvonex.BodyWornCamera;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.BodyWornCamera.Recording;
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Common.Proxy.Server.WCF;
using VideoOS.Platform;

namespace Telvonex.BodyWornCameraService.Management
{
    internal class EvidenceLockService : IEvidenceLockService
    {
        /// <summary>
        /// Only a Corporate server reports support; CreateEvidenceLockAsync does not check this
        /// itself.
        /// </summary>
        public bool IsEvidenceLockSupported() => SystemInfoHelper.GetServerType() == ServerType.Corporate;

        public Task CreateEvidenceLockAsync(SourceId sourceId, DateTime startTime, DateTime endTime, int retentionTimeDays, Category category, PropertyCollection propertyCollection, CancellationToken ct = default(CancellationToken))
        {
            VideoOS.Platform.Login.LoginSettings loginSettings = VideoOS.Platform.Login.LoginSettingsCache.GetLoginSettings(EnvironmentManager.Instance.MasterSite);
            using (ServerCommandServiceClient client = WcfClient.CreateWcfClient(loginSettings))
            {
                Guid[] deviceGuids = GetDeviceGuids(sourceId);
                // The text form of this new reference is stored with the lock.
                MarkedDataReference markedDataReference = client.MarkedDataGetNewReference(Guid.NewGuid().ToString(), deviceGuids, false);
                // Retention counts from the end of the footage; for example, an end at 10:00 with
                // 30 retention days gives an expiry 30 days after 10:00.
                DateTime expiry = endTime.AddDays(retentionTimeDays);

                // Old footage or zero retention days would give an expiry that has already passed,
                // so the lock is kept until one day from now instead.
                if (expiry <= DateTime.UtcNow)
                {
                    expiry = DateTime.UtcNow.AddDays(1);
                }

                Result result;
                // Both values come from the property collection. A missing or empty category name
                // leads to the exception in the else branch.
                propertyCollection.TryGetText(KnownProperties.PropNameCategory, out string categoryName);
                propertyCollection.TryGetText(KnownProperties.PropNameNotes, out string description);

                if (!string.IsNullOrEmpty(categoryName))
                {
                    // When a lock with the same exact span already exists, nothing is created and
                    // no error is raised, so retries do not stack duplicate locks.
                    if (!EvidenceLockExists(client, loginSettings, deviceGuids, startTime, endTime))
                    {
                        result = client.MarkedDataCreate(loginSettings.Token, Guid.NewGuid(), deviceGuids,
                            startTime,
                            startTime,
                            endTime,
                            markedDataReference.ToString(),
                            categoryName,
                            description,
                            2,
                            true,
                            expiry,
                            new RetentionOption {  RetentionOptionType = RetentionOptionType.TimeBased, RetentionUnits = -1 });

                        // Any status other than Success becomes a plain Exception that names the
                        // source and the span.
                        if (result.Status != ResultStatus.Success)
                        {
                            throw new Exception($"Failed to create evidence lock for SourceId: {sourceId} " +
                                                $" startTime {startTime} endTime {endTime}");
                        }
                    }
                }
                else
                {
                    throw new Exception("Failed to create evidence lock Category name empty for " +
                                        $"SourceId: {sourceId} startTime {startTime} endTime {endTime}");
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Fetches at most 1000 marked-data entries for the source's devices and deletes them one
        /// by one. A source with more than 1000 entries keeps the rest.
        /// </summary>
        public Task DeleteAllEvidenceLocksAsync(SourceId sourceId, CancellationToken ct = default(CancellationToken))
        {
            VideoOS.Platform.Login.LoginSettings loginSettings = VideoOS.Platform.Login.LoginSettingsCache.GetLoginSettings(EnvironmentManager.Instance.MasterSite);
            using (ServerCommandServiceClient client = WcfClient.CreateWcfClient(loginSettings))
            {
                Guid[] deviceGuids = GetDeviceGuids(sourceId);
                client.MarkedDataGetNewReference(Guid.NewGuid().ToString(), deviceGuids, false);
                var markedDataList = client.MarkedDataSearch(loginSettings.Token, deviceGuids,
                    null, null,
                    DateTime.MinValue.ToUniversalTime(), DateTime.MinValue.ToUniversalTime(), DateTime.MinValue.ToUniversalTime(),
                    DateTime.UtcNow,
                    DateTime.MinValue.ToUniversalTime(), DateTime.MinValue.ToUniversalTime(), DateTime.MinValue.ToUniversalTime(), DateTime.MinValue.ToUniversalTime(), 0, 1000, SortOrderOption.Descending, true);

                if (markedDataList.Length != 0)
                {
                    foreach (var markedData in markedDataList)
                    {
                        // Each entry is deleted in its own call, so an exception partway through
                        // leaves the earlier entries already removed.
                        client.MarkedDataDelete(loginSettings.Token, new[] { markedData.Id });
                    }
                }

                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The search is narrowed to the given span and returns at most 5 entries. Only a lock
        /// whose start and end both match exactly counts, so an overlapping lock with other bounds
        /// gives false.
        /// </summary>
        private bool EvidenceLockExists(ServerCommandServiceClient client, VideoOS.Platform.Login.LoginSettings loginSettings, Guid[] deviceGuids, DateTime startTime, DateTime endTime)
        {
            var markedDataList = client.MarkedDataSearch(loginSettings.Token, deviceGuids,
                null, null,
                DateTime.MinValue.ToUniversalTime(), DateTime.MinValue.ToUniversalTime(),
                startTime, endTime,
                startTime, endTime, DateTime.MinValue.ToUniversalTime(), DateTime.MinValue.ToUniversalTime(), 0, 5, SortOrderOption.Descending, true);

            if (markedDataList.Length != 0)
            {
                foreach (MarkedData markedData in markedDataList)
                {
                    if (startTime == markedData.StartTime && endTime == markedData.EndTime)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the IDs in the order camera, microphone, metadata. A missing device makes the Id
        /// access throw, so the source must still exist as hardware.
        /// </summary>
        private Guid[] GetDeviceGuids(SourceId sourceId)
        {
            IDriverManagement driverManagement = new DriverManagement();
            VideoOS.Platform.ConfigurationItems.Camera camera;
            VideoOS.Platform.ConfigurationItems.Microphone microphone;
            VideoOS.Platform.ConfigurationItems.Metadata metadata;

            driverManagement.GetDevices(sourceId, out camera, out microphone, out metadata);

            return new[]
            {
                new Guid(camera.Id),
                new Guid(microphone.Id),
                new Guid(metadata.Id),
            };
        }
    }
}
