/*
 * Checks that license plate lists saved through a SynchronizableListService are stored in the VMS,
 * take their synchronized flag from the per-device results of a sync run, and can be deleted.
 * PlateListService supplies the device side: every device reports success except those in Failing.
 * A second service over the same library id, read after RefreshCache, shows what was actually
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Administration.ListManagement;
using Telvonex.OptimizerCommon.Administration.ListManagement.LicensePlate;
using VideoOS.Platform;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class ListManagementTests
    {
        /// <summary>
        /// Gives the service a concrete DeviceState it can build for a device with a given success
        /// flag.
        /// </summary>
        private class Synchronized : DeviceState
        {
            public Synchronized(FQID device, bool success)
                : base(device, success)
            {
            }
        }

        /// <summary>A license plate list service whose devices accept every list but the ones in <see cref="Failing"/>.</summary>
        private class PlateListService : SynchronizableListService<LicensePlateElement>
        {
            public PlateListService(Guid libraryId)
                : base(libraryId)
            {
            }

            public List<FQID> Failing { get; } = new List<FQID>();

            /// <summary>
            /// Asking for device states runs the same sync routine, so both give the same answer
            /// for each device.
            /// </summary>
            public override Task<List<DeviceState>> GetDeviceStatesAsync(List<FQID> devices) => SynchronizeToDevicesAsync(devices);

            /// <summary>
            /// Import and export are not used by these tests and throw.
            /// </summary>
            public override List<LicensePlateElement> ImportElements(string fileContent) => throw new NotSupportedException();

            public override string ExportElement(List<LicensePlateElement> listElements) => throw new NotSupportedException();

            /// <summary>
            /// Each device gets one state, which is successful unless the device is listed in
            /// Failing.
            /// </summary>
            protected override Task<List<DeviceState>> SynchronizeToDevicesAsync(List<FQID> devices) =>
                Task.FromResult(devices.Select(d => (DeviceState)new Synchronized(d, !Failing.Contains(d))).ToList());

            /// <summary>
            /// Copies Elements and Devices into new lists, so changes to the clone leave the source
            /// list's collections untouched.
            /// </summary>
            protected override SynchronizableList<LicensePlateElement> CloneList(SynchronizableList<LicensePlateElement> list) =>
                new SynchronizableList<LicensePlateElement>
                {
                    Id = list.Id, Name = list.Name, Elements = list.Elements.ToList(), Devices = list.Devices.ToList(), IsSynchronized = list.IsSynchronized
                };
        }

        [Fact]
        public async Task ListsAreStoredInTheVmsAndMarkedSynchronizedPerDevice()
        {
            Vms.Login();
            var libraryId = Guid.NewGuid();
            var gate = new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Camera);
            var yard = new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Camera);
            var service = new PlateListService(libraryId);

            // Each list is bound to one camera, Wanted to gate and Staff to yard, and both start
            // unsynchronized.
            var wanted = new SynchronizableList<LicensePlateElement> { Name = "Wanted", Elements = { new LicensePlateElement() }, Devices = { gate }, IsSynchronized = false };
            var staff = new SynchronizableList<LicensePlateElement> { Name = "Staff", Devices = { yard }, IsSynchronized = false };
            wanted.Id = service.SaveList(wanted);
            staff.Id = service.SaveList(staff);
            // yard is set to fail only after both lists are saved, so only the sync run sees the
            // failure.
            service.Failing.Add(yard);

            var states = await service.SynchronizeAllAsync(CancellationToken.None);

            // There are two states, one for each device across the two lists.
            Assert.Equal(2, states.Count);
            var reread = new PlateListService(libraryId);
            reread.RefreshCache();
            // Staff stays unsynchronized because yard failed, and Wanted is marked synchronized
            // because gate succeeded.
            var lists = reread.GetLists(onlyMyLists: true);
            Assert.Equal(new[] { "Staff", "Wanted" }, lists.Select(l => l.Name).ToArray());
            Assert.Equal(new[] { false, true }, lists.Select(l => l.IsSynchronized).ToArray());
            Assert.Single(lists[1].Elements);
            Assert.Equal(gate, lists[1].Devices.Single());

            // After Wanted is deleted and the cache refreshed, only Staff is left, even when lists
            // are not limited to this service's own.
            reread.DeleteList(lists[1]);
            reread.RefreshCache();
            Assert.Equal("Staff", reread.GetLists(onlyMyLists: false).Single().Name);
        }
    }
}
