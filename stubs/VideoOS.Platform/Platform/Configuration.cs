// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform
{
    /// <summary>The site's items (by FQID and kind) and the plug-in stores of the management server.</summary>
    public class Configuration
    {
        private Configuration()
        {
        }

        public static Configuration Instance { get; } = new Configuration();

        public FQID ServerFQID => Site.ManagementServerFqid;

        private static VmsSite Site => VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");

        public List<Item> GetItemsByKind(Guid kind) => Site.GetItemsByKind(kind);

        public Item GetItem(FQID fqid) => Site.GetItem(fqid);

        /// <summary>The top of the site's item tree: the management server's item.</summary>
        public List<Item> GetItems(ItemHierarchy itemHierarchy) => Site.GetItemsByKind(Kind.Server).Take(1).ToList();

        /// <summary>
        /// Collects the site's devices (hardware, cameras, metadata, speakers) on another thread and hands
        /// them to itemsCallback on the caller's synchronization context (its UI thread) when it has one;
        /// a failure goes to errorCallback when one is given.
        /// </summary>
        public void GetItemsAsync(Action<List<Item>, object> itemsCallback, object callerReference, Action<Exception, object> errorCallback)
        {
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var items = new List<Item>();
                    foreach (var kind in new[] { Kind.Hardware, Kind.Camera, Kind.Metadata, Kind.Speaker })
                    {
                        items.AddRange(Site.GetItemsByKind(kind));
                    }

                    if (context == null)
                    {
                        itemsCallback(items, callerReference);
                    }
                    else
                    {
                        context.Post(_ => itemsCallback(items, callerReference), null);
                    }
                }
                catch (Exception ex) when (errorCallback != null)
                {
                    errorCallback(ex, callerReference);
                }
            });
        }

        public Item GetItem(Guid objectId, Guid kind) => Site.GetItemsByKind(kind).Find(i => i.FQID.ObjectId == objectId);

        /// <summary>A configuration item of a kind: a device of the site, else an item a plug-in stored.</summary>
        public Item GetItem(ServerId serverId, Guid objectId, Guid kind) => GetItem(objectId, kind) ?? Site.FindPluginItem(kind, objectId);

        public XmlNode GetOptionsConfiguration(Guid pluginId, bool userPrivate) => Site.GetOptions(pluginId, userPrivate);

        public void SaveOptionsConfiguration(Guid pluginId, bool userPrivate, XmlNode configuration) => Site.SaveOptions(pluginId, userPrivate, configuration);

        public Item GetItemConfiguration(Guid pluginId, Guid kind, Guid itemId) => Site.GetPluginItem(pluginId, kind, itemId);

        public List<Item> GetItemConfigurations(Guid pluginId, Item parent, Guid kind) => Site.GetPluginItems(pluginId, kind);

        public void SaveItemConfiguration(Guid pluginId, Item item) => Site.SavePluginItem(pluginId, item);

        public void DeleteItemConfiguration(Guid pluginId, Item item) => Site.DeletePluginItem(pluginId, item);

        public void RefreshConfiguration(Guid kind)
        {
        }
    }
}
