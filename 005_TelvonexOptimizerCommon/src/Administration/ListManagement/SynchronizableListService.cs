/*
 * Manages named lists in a single stored library and keeps a per-library cache of them. Reads
 * return clones of the cache. Saves reread the store and do a three-way merge of the caller's
 * list, the cached copy it started from and the current stored copy, then write the whole library
 * back. Cache and semaphores are static per element type and keyed by library id, so services for
 * the same library share them. Derived classes supply the device push, cloning and import/export;
 * SynchronizeAllAsync pushes unsynchronized lists and records per-list success.
 */
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.OptimizerCommon.RoleSettings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Util;

namespace Telvonex.OptimizerCommon.Administration.ListManagement
{
    public abstract class SynchronizableListService<T> : ISynchronizableListService<T> where T : ListElement
    {
        /// <summary>
        /// Holds one permission item per list id. It decides visibility for non-admins and receives
        /// new or renamed lists from admins.
        /// </summary>
        private readonly IPermissionItemCollection permissionItemCollection = new LpSitePermissionItemCollection();
        private readonly IUserConfigurationService userConfigService = new UserConfigurationService(EnvironmentManager.Instance.MasterSite.ServerId);

        private IRolePermissionService rolePermissionService = new RolePermissionService();
        /// <summary>
        /// Static for each closed type T and shared by all instances. Each entry holds a library's
        /// lists in name order as of the last load, later updated in place by saves and deletes.
        /// </summary>
        private static Dictionary<Guid, List<SynchronizableList<T>>> cachedLists = new Dictionary<Guid, List<SynchronizableList<T>>>();
        /// <summary>
        /// A SemaphoreSlim(1) per library, so only one SynchronizeAllAsync per library runs at a
        /// time, across instances.
        /// </summary>
        private static Dictionary<Guid, SemaphoreSlim> syncLock = new Dictionary<Guid, SemaphoreSlim>();
        
        private IObjectStoreService<ListLibrary<T>> libraryStoreService;
        private Guid libraryId;

        /// <summary>
        /// Creates a T with its parameterless constructor only to read its version, so T must have
        /// one or Activator throws.
        /// </summary>
        private Version CurrentVersion => ((T)Activator.CreateInstance(typeof(T))).CurrentVersion;

        public SynchronizableListService(Guid libraryId)
        {
            libraryStoreService = new MilestoneItemStoreService<ListLibrary<T>>(libraryId, true);
            this.libraryId = libraryId;

            // A second service for an already cached library reuses the cache. Use RefreshCache to
            // reload it from the store.
            if (!cachedLists.ContainsKey(libraryId))
            {
                RefreshCache();
            }

            if (!syncLock.ContainsKey(libraryId))
            {
                syncLock[libraryId] = new SemaphoreSlim(1);
            }
        }
        
        public void RefreshCache()
        {
            cachedLists[libraryId] = GetListsFromDb();
        }

        public List<SynchronizableList<T>> GetLists(bool onlyMyLists)
        {
            // Clones keep caller edits away from the cached lists. SaveList later uses the cached
            // copy as the base of its merge.
            var result = cachedLists[libraryId].Select(l => CloneList(l)).ToList();
            if (onlyMyLists)
            {
                result = GetOnlyMyLists(result);
            }
            return result;
        }
        
       public void DeleteList(SynchronizableList<T> list)
        {
            DeleteListFromDb(list);
            // Matches by Id, not reference, because callers hold clones.
            cachedLists[libraryId].RemoveAll(l=>l.Id == list.Id);
            permissionItemCollection.Remove(list.Id);
        }

        public Guid SaveList(SynchronizableList<T> newList)
        {
            Guid listGuid;
            // Read from the store rather than the cache, so changes saved by other clients are
            // merged in.
            var dbLists = GetListsFromDb();
            var i = dbLists.IndexOf(newList);
            // A new or renamed list updates the role permissions
            var nameChanged = i < 0 || dbLists[i].Name != newList.Name;

            var l = cachedLists[libraryId].IndexOf(newList);
            // A list missing from the store or the cache has no merge base, so it is written as
            // given.
            if (i < 0 || l < 0)
            {
                listGuid = SaveListToDb(newList);
            }
            else
            {
                /// Merge list elements that were added in long time local editing and new changes from the server
                var mergedList = GetMergedList(newList, cachedLists[libraryId][l], dbLists[i]);
                // The merge mutates and returns the stored copy, which is then written.
                listGuid = SaveListToDb(mergedList);
            }
            
            // The cache keeps a clone of the caller's list, not the merged result. Elements that
            // came only from the store reach the cache after RefreshCache.
            if (l < 0)
            {
                cachedLists[libraryId].Add(CloneList(newList));
            }
            else
            {
                cachedLists[libraryId][l] = CloneList(newList);
            }

            // Only admins register permission items. A rename calls Add again with the same id and
            // the new name.
            if (userConfigService.IsAdmin())
            {
                if (nameChanged)
                {
                    permissionItemCollection.Add(listGuid, newList.Name);
                }
            }

            return listGuid;
        }


        public async Task<List<DeviceState>> SynchronizeAllAsync(CancellationToken ct)
        {
            // Unsynchronized lists are read from the store before the lock is taken.
            List<SynchronizableList<T>> unsyncLists = GetListsFromDb().Where(l => !l.IsSynchronized).ToList();

            // The token is not passed to the wait. It is checked once the lock is held, and
            // cancellation then gives an empty result without touching devices.
            await syncLock[libraryId].WaitAsync();
            try
            {
                if (ct.IsCancellationRequested)
                {
                    return new List<DeviceState>();
                }

                // Each device is pushed once even if several unsynchronized lists target it.
                var devicesToSyncWith = unsyncLists.SelectMany(d => d.Devices).Distinct().ToList();
                var statusAfterSync = await SynchronizeToDevicesAsync(devicesToSyncWith);
                var faultyDevices = statusAfterSync.Where(r => r.Success == false).Select(r => r.Device).ToList();
                foreach (var unsyncList in unsyncLists)
                {
                    // A list counts as synchronized only if none of its devices failed. For
                    // example, a list on devices A and B with B failing stays unsynchronized.
                    unsyncList.IsSynchronized = !unsyncList.Devices.Any(d => faultyDevices.Contains(d));
                    // Each save rereads the store and merges, so element edits made by others in
                    // the meantime are kept.
                    SaveList(unsyncList);
                }

                // Copies only IsSynchronized from the store into every cached list, leaving their
                // other cached fields as they are.
                UpdateCacheWithSyncStateFromDb();
                return statusAfterSync;
            }
            finally
            {
                syncLock[libraryId].Release();
            }
        }

        protected List<SynchronizableList<T>> GetListsFromDb()
        {
            var library = LoadLibrary();
            // Ordering by name gives GetLists and the cache a stable display order.
            return library.Lists.OrderBy(l => l.Name).ToList();
        }

        private void UpdateCacheWithSyncStateFromDb()
        {
            var dbLists = GetListsFromDb();
            foreach (var list in cachedLists[libraryId])
            {
                var dbList = dbLists.FirstOrDefault(l => l.Equals(list));
                if (dbList != null)
                {
                    list.IsSynchronized = dbList.IsSynchronized;
                }
            }
        }

        [Localizable(false)]
        private List<SynchronizableList<T>> GetOnlyMyLists(List<SynchronizableList<T>> allLists)
        {
            // Copies the list so filtering never changes the caller's list.
            var myLists = allLists.ToList();
            if (!myLists.Any())
            {
                return myLists;
            }

            if (!userConfigService.IsAdmin())
            {
                // Both edit and read must be granted. A list with only read permission is hidden.
                myLists = myLists.Where(l => permissionItemCollection.HasPermission(l.Id, LpSitePermissionItemCollection.EditActionId) && permissionItemCollection.HasPermission(l.Id, LpSitePermissionItemCollection.ReadActionId)).ToList();
            }

            else
            {
                // Admins see every list, and their first call triggers the migration of old role
                // ids.
                ConvertToMIPRoleSettings(myLists);
            }

            return myLists;
        }

        private void ConvertToMIPRoleSettings(List<SynchronizableList<T>> lists)
        {
            // The check is global: once any permission item exists, no list goes through this loop
            // again.
            if (permissionItemCollection.GetItems().Any())
            {
                // Lists already migrated
                return;
            }
            
            foreach (var list in lists)
            {
                var item = permissionItemCollection.Add(list.Id, list.Name);
                foreach (var roleId in list.UserRoleIds)
                {
                    SecurityAccess.SetPermittedAction(roleId, item, LpSitePermissionItemCollection.EditActionId, true);
                    SecurityAccess.SetPermittedAction(roleId, item, LpSitePermissionItemCollection.ReadActionId, true);
                }
            }
        }

        /// <summary>
        /// Three-way merge: newList is the caller's edit, cachedList is the state it was cloned
        /// from, and dbList is the current store. Name, devices and sync flag overwrite the stored
        /// values only where the caller changed them from cachedList. The merge mutates and returns
        /// dbList.
        /// </summary>
        private SynchronizableList<T> GetMergedList(SynchronizableList<T> newList, SynchronizableList<T> cachedList, SynchronizableList<T> dbList)
        {
            if (!newList.Name.Equals(cachedList.Name))
            {
                dbList.Name = newList.Name;
            }

            // Order is ignored. For example, cached [A,B] and new [B,A] keep the stored devices,
            // while new [A,B,C] or [A] replaces them.
            if (newList.Devices.Any(d => !cachedList.Devices.Contains(d)) || newList.Devices.Count != cachedList.Devices.Count)
            {
                dbList.Devices = newList.Devices;
            }

            if (newList.IsSynchronized != cachedList.IsSynchronized)
            {
                dbList.IsSynchronized = newList.IsSynchronized;
            }

            // Elements newer than the newest cached LastChanged count as local additions or edits.
            // An empty cached list gives MinValue, so every element counts. For example, with a
            // cached maximum of 10:00, an element stamped 10:05 is applied and one stamped 09:00
            // is left to the stored copy.
            var lastChange = cachedList?.Elements != null && cachedList.Elements.Any() ? cachedList?.Elements?.Max(el => el.LastChanged) : DateTime.MinValue;
            var newElements = newList.Elements.Where(el => el.LastChanged > lastChange);
            // Except compares by element Id, so only cached elements whose Id is gone from newList
            // are deleted from the stored copy.
            var deletedElements = cachedList.Elements.Except(newList.Elements);

            foreach (var deletedElement in deletedElements)
            {
                dbList.Elements.Remove(deletedElement);
            }
            foreach (var newElement in newElements)
            {
                // Replaces the stored element with the same Id, or appends it.
                var i = dbList.Elements.IndexOf(newElement);
                if (i < 0)
                {
                    dbList.Elements.Add(newElement);

                }
                else
                {
                    dbList.Elements[i] = newElement;
                }
            }

            return dbList;
        }

        private Guid SaveListToDb(SynchronizableList<T> list)
        {
            // A list with an empty Id gets a new one here, and that Id is returned.
            if (list.Id == default(Guid))
            {
                list.Id = Guid.NewGuid();
            }

            var library = LoadLibrary();
            // Replaces the stored entry with the same Id, or appends, then saves the whole
            // library.
            var dbList = library.Lists.FirstOrDefault(l => l.Id == list.Id);
            if (dbList != null)
            {
                var index = library.Lists.IndexOf(dbList);
                library.Lists[index] = list;
            }
            else
            {
                library.Lists.Add(list);
            }

            // Every save stamps the client's version, so a library written by a newer client is
            // later rejected by older ones.
            library.Version = CurrentVersion;

            libraryStoreService.Save(library);
            return list.Id;
        }

        private void DeleteListFromDb(SynchronizableList<T> list)
        {
            var library = LoadLibrary();

            // Every list that shares a device with the deleted one is flagged for resync, because
            // the devices still hold the deleted list's data.
            var unsyncDevices = list.Devices;
            var unsyncLists = library.Lists.Where(l => l.Devices.Any(d => unsyncDevices.Contains(d)));
            foreach (var unsyncList in unsyncLists)
            {
                unsyncList.IsSynchronized = false;
            }

            // Removal matches by Id, so a clone of the list works.
            library.Lists.Remove(list);
            libraryStoreService.Save(library);
            // Brings the new sync flags into the cache. DeleteList then removes the list from the
            // cache.
            UpdateCacheWithSyncStateFromDb();
        }

        [Localizable(false)]
        private ListLibrary<T> LoadLibrary()
        {
            var library = libraryStoreService.Load();
            if (library.Version == null)
            {
                library.Version = library.Lists.Any() ? new Version(1, 0) : CurrentVersion;
            }

            // Accepts only versions up to the current one with the same major number. For example,
            // with current 2.1, a library at 2.0 loads, while 2.2 or 1.5 throws.
            if (library.Version > CurrentVersion || library.Version.Major != CurrentVersion.Major)
            {
                throw new IncompatibleLibraryVersionException($"Library version {library.Version.ToString(2)} not supported by this client ({CurrentVersion.ToString(2)}");
            }

            return library;
        }

        public abstract Task<List<DeviceState>> GetDeviceStatesAsync(List<FQID> devices);
        
        public abstract List<T> ImportElements(string fileContent);

        public abstract string ExportElement(List<T> listElements);

        /// <summary>
        /// Pushes the lists to the given devices and returns a state per device.
        /// SynchronizeAllAsync uses each state's Success and Device.
        /// </summary>
        protected abstract Task<List<DeviceState>> SynchronizeToDevicesAsync(List<FQID> devices);


        /// <summary>
        /// Used on every list that goes into or out of the cache.
        /// </summary>
        protected abstract SynchronizableList<T> CloneList(SynchronizableList<T> list);

    }
}
