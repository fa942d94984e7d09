/*
 * Declares the service behind lists of a ListElement type. It refreshes a cache, lists, saves and
 * deletes lists, synchronizes them to devices asynchronously with cancellation, reads device
 * states, and imports elements from text or exports them to text.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration.ListManagement
{
    /// <summary>
    /// Lists of elements kept in the VMS and synchronized to devices.
    /// </summary>
    public interface ISynchronizableListService<T> where T : ListElement
    {
        void RefreshCache();

        List<SynchronizableList<T>> GetLists(bool onlyMyLists);

        void DeleteList(SynchronizableList<T> list);

        System.Guid SaveList(SynchronizableList<T> newList);

        Task<List<DeviceState>> SynchronizeAllAsync(CancellationToken ct);

        Task<List<DeviceState>> GetDeviceStatesAsync(List<FQID> devices);

        List<T> ImportElements(string fileContent);

        string ExportElement(List<T> listElements);
    }
}
