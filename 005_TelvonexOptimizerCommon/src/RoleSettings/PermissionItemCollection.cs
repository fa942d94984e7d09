using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Util;

namespace Telvonex.OptimizerCommon.RoleSettings
{
    /// <summary>
    /// Collection of items that supports <see cref="SecurityAction"/>
    /// </summary>
    public class PermissionItemCollection : IPermissionItemCollection
    {
        private readonly ServerId serverId;
        private readonly Guid pluginId;
        private readonly Item parentItem;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="pluginId">The UUID of the calling plugin. Needed to fetch configuration.</param>
        /// <param name="itemKind"></param>
        /// <param name="actions"></param>
        /// <param name="parentItem"></param>
        public PermissionItemCollection(ServerId serverId, Guid pluginId, Guid itemKind,
                                        IEnumerable<SecurityAction> actions, Item parentItem = null)
        {
            this.serverId = serverId;
            this.pluginId = pluginId;
            ItemKind = itemKind;
            Actions = new List<SecurityAction>(actions);
            this.parentItem = parentItem;
        }

        /// <summary>
        /// Ex: <see cref="Kind.Metadata"/>, <see cref="Kind.Rule"/>, ect..
        /// </summary>
        public Guid ItemKind { get; }

        /// <summary>
        /// List of actions that the items in this collection support, in order.
        /// Ex: Playback, Export, ..
        /// </summary>
        public IReadOnlyList<SecurityAction> Actions { get; }

        /// <summary>
        /// All of the items in the collection
        /// </summary>
        /// <returns></returns>
        public IReadOnlyList<Item> GetItems()
        {
            return Configuration.Instance.GetItemConfigurations(pluginId, parentItem, ItemKind);
        }

        /// <summary>
        /// Check if we have a certain permission. 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public bool HasPermission(Guid id, string actionId)
        {
            var item = Configuration.Instance.GetItemConfiguration(pluginId, ItemKind, id);
            if (item != null)
            {
                try
                {
                    SecurityAccess.CheckPermission(item, actionId);
                    return true;
                }
                catch (NotAuthorizedMIPException)
                {
                    // No permission
                }
            }

            return false;
        }

        /// <summary>
        /// Add an item to the collection
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public Item Add(Guid id, string name)
        {
            var item = new Item(serverId, parentItem != null? parentItem.FQID.ObjectId : Guid.Empty, id, name, FolderType.No, ItemKind);
            Configuration.Instance.SaveItemConfiguration(pluginId, item);
            return item;
        }

        /// <summary>
        /// Rmeove and item from the collection
        /// </summary>
        public void Remove(Guid id)
        {
            var item = Configuration.Instance.GetItem(serverId, id, ItemKind);
            if (item != null)
            {
                Configuration.Instance.DeleteItemConfiguration(pluginId, item);
            }
        }
    }
}
