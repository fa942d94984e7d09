/*
 * Runs developer commands against the VMS for testing and cleanup. Execute dispatches each command
 * and blocks with Wait, so the async work finishes before Execute returns, and failures surface
 * wrapped in an AggregateException. The handler keeps one sample source, created in the
 * constructor. AddUser registers that source as hardware, and the transfer-error command raises an
 * alarm on it. Flush switching changes a flag on the Swift callback passed in at construction.
 */
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCamera.Network;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCamera.Service.Dev;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCamera.User;
using Telvonex.BodyWornCameraService.Swift;
using Telvonex.BodyWornCameraService.Util;
using Telvonex.BodyWornCameraService.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.BodyWornCameraService.Dev
{
    internal class DevCommandHandler
    {
        private readonly BodyWornSwiftCallback swiftCallBackHandler;
        /// <summary>
        /// Maps sample source IDs to hardware display names; it holds exactly one entry from
        /// construction on.
        /// </summary>
        private readonly Dictionary<SourceId, string> sourceIdList = new Dictionary<SourceId, string>();

        public DevCommandHandler(BodyWornSwiftCallback swiftCallBackHandler)
        {
            this.swiftCallBackHandler = swiftCallBackHandler;
            IUserSourceIdFactory userSourceIdFactory = new UserSourceIdFactory();

            sourceIdList.Add(userSourceIdFactory.CreateNew("Jordan"), string.Format(Constants.DefaultHardwareNameUser, "Jordan Sample"));
        }

        public void Execute(DevCommand command)
        {
            switch (command)
            {
                case Telvonex.BodyWornCamera.Service.Dev.DevCommand.AddNewUser:
                    AddUser();
                    return;
                case Telvonex.BodyWornCamera.Service.Dev.DevCommand.LogSources:
                    LogSourceAsync().Wait();
                    return;
                case Telvonex.BodyWornCamera.Service.Dev.DevCommand.TriggerTransferError:
                    TriggerTransferErrorAsync().Wait();
                    return;
                case Telvonex.BodyWornCamera.Service.Dev.DevCommand.StartRecordingFlush:
                    EnableRecordingFlush(true);
                    return;
                case Telvonex.BodyWornCamera.Service.Dev.DevCommand.StopRecordingFlush:
                    EnableRecordingFlush(false);
                    return;
                case Telvonex.BodyWornCamera.Service.Dev.DevCommand.RemoveAllHardware:
                    RemoveAllHardwareAsync().Wait();
                    return;
            }

            // Every handled case returns, so only an unhandled command reaches this throw.
            throw new NotImplementedException();
        }

        private async Task RemoveAllHardwareAsync()
        {
            IDriverManagement driverManagement = new DriverManagement();
            // Bookmarks and evidence locks are cleared while the devices still exist, because the
            // evidence lock service looks up the devices behind each source.
            RemoveEvidenceLockAndBookmarks(await driverManagement.GetSourcesAsync());
            await driverManagement.RemoveAllHardwareAsync();
        }

        private void RemoveEvidenceLockAndBookmarks(IEnumerable<SourceId> sourceIds)
        {
            IEvidenceLockService evidenceLockService = new EvidenceLockService();
            IBookmarkService bookmarkService = new BookmarkService(SystemMode.UserCentric);
            foreach (var sourceId in sourceIds)
            {
                // Neither returned task is awaited. EvidenceLockService does all its work before
                // returning, so its locks are already gone when the call returns.
                bookmarkService.DeleteAllBookmarksAsync(sourceId);
                evidenceLockService.DeleteAllEvidenceLocksAsync(sourceId);
            }
        }

        private void EnableRecordingFlush(bool enable)
        {
            // The flag lives on the callback instance shared at construction, not on this handler.
            swiftCallBackHandler.IsFlushing = enable;
            LoggerRegistryConfig.Log.Info($"Flushing is: {enable}");
        }

        private async Task TriggerTransferErrorAsync()
        {
            string description = $"Application: {Constants.ProductName}\nMachine: {Environment.MachineName}\nError: Disk is full";
            IDriverManagement driverManagement = new DriverManagement();
            XProtectNotificationService xProtectNotificationService = new XProtectNotificationService("Telvonex Recording Transfer");
            // The alarm always targets the single sample source and carries a fresh random
            // recording ID.
            SourceId sourceId = sourceIdList.Keys.First();
            RecordingId recordingId = new RecordingId(Guid.NewGuid().ToString());
            VideoOS.Platform.Item item = await driverManagement.GetHardwareForSourceAsync(sourceId);
            xProtectNotificationService.SendAlarm($"Recording transfer error ({Environment.MachineName})", item, DateTime.Now, description, recordingId.ToString());
        }

        private void AddUser()
        {
            IDriverManagement driverManagement = new DriverManagement();
            foreach (var kvp in sourceIdList)
            {
                string groupName = Constants.DefaultDriverUserCameraGroupName;
                // Each sample source is added enabled to the default user camera group; Wait makes
                // the additions run one after another.
                driverManagement.AddSourceAsync(kvp.Key, kvp.Value, groupName, true).Wait();
            }
        }

        private async Task LogSourceAsync()
        {
            IDriverManagement driverManagement = new DriverManagement();
            IEnumerable<SourceId> sourceList = await driverManagement.GetSourcesAsync();

            foreach (SourceId sourceId in sourceList)
            {
                // A source that is not in the sample list is logged with an empty name, because
                // TryGetValue leaves name null on a miss.
                sourceIdList.TryGetValue(sourceId, out string name);
                LoggerRegistryConfig.Log.Debug("Source: " + sourceId + " (" + name + ")");
            }
        }
    }
}
