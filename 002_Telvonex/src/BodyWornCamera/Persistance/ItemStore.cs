/*
 * Keeps a dictionary of items by id in an XML file through XmlDataStore and creates the file on
 * first use. Every call loads the whole collection from disk, and SetItem writes all of it back.
 * Nothing is cached between calls, so each read sees the file as it is at that moment. Enumeration
 * also works on a freshly loaded collection.
 */
using System;
using System.Collections.Generic;
using Telvonex.LoggerRegistryConfig;
using System.IO;
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.BodyWornCamera.Persistance
{
    public class ItemStore<T> : IItemStore<T>, IEnumerable<KeyValuePair<string, T>>
    {
        private readonly IDataStore<ItemCollection<T>> itemDataStore;

        public ItemStore(string dbFile)
        {
            itemDataStore = new XmlDataStore<ItemCollection<T>>(dbFile);
            // Must run after the data store is assigned, because setup saves an empty collection
            // through it.
            SetUpDatabaseFile(dbFile);
        }

        /// <summary>
        /// Adds or replaces the item under id, then saves the whole collection; a null id makes the
        /// dictionary throw.
        /// </summary>
        public void SetItem(string id, T item)
        {
            ItemCollection<T> itemCollection = itemDataStore.Load();
            itemCollection.Items[id] = item;
            itemDataStore.Save(itemCollection);
        }

        public bool FindItem(string id, out T item)
        {
            // A null id returns false instead of throwing.
            if (id != null)
            {
                ItemCollection<T> itemCollection = itemDataStore.Load();
                if (itemCollection.Items.ContainsKey(id))
                {
                    item = itemCollection.Items[id];
                    return true;
                }
            }

            item = default(T);
            return false;
        }

        /// <summary>
        /// Enumerates a collection loaded at call time; SetItem calls made later don't change it.
        /// </summary>
        public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
        {
            return itemDataStore.Load().Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Acts only when the file is missing; an existing file is left as it is.
        /// </summary>
        private void SetUpDatabaseFile(string dbFile)
        {
            if (!File.Exists(dbFile))
            {
                // Does nothing if the directory already exists.
                Directory.CreateDirectory(Constants.ApplicationDataDirectory);
                itemDataStore.Save(new ItemCollection<T>());
                try
                {
                    // Runs after the save, because the file must exist before its access rules can
                    // be set.
                    FilePermissionService.SetFullControlForLocalUserGroup(dbFile);
                }
                catch (PlatformNotSupportedException ex)
                {
                    // No file access rules on this platform: the file keeps its default access.
                    Log.Warn("Could not set access rules on " + dbFile, ex);
                }
            }
        }
    }
}
