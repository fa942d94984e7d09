// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>
    /// The devices of one kind under a hardware (its child items), or the members of a device group
    /// (the device paths its "Members" property lists). Not an SDK type.
    /// </summary>
    public abstract class DeviceFolder<T>
    {
        private readonly string path;
        private readonly string itemType;
        private readonly Func<ConfigurationItem, T> create;

        internal DeviceFolder(string path, string itemType, Func<ConfigurationItem, T> create)
        {
            this.path = path;
            this.itemType = itemType;
            this.create = create;
        }

        protected List<T> Items
        {
            get
            {
                var site = VmsSite.Current;
                if (site == null)
                {
                    return new List<T>();
                }

                var group = site.Find(path);
                var members = group?.Properties.FirstOrDefault(p => p.Key == "Members");
                var items = members != null
                    ? members.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(site.Find).Where(i => i != null)
                    : site.Children(path + "/" + itemType + "Folder").Concat(site.Children(path));
                return items.Where(i => i.ItemType == itemType).GroupBy(i => i.Path).Select(g => create(g.First())).ToList();
            }
        }

        /// <summary>Adds a device to a device group.</summary>
        public ServerTask AddDeviceGroupMember(string devicePath)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            lock (site.Lock)
            {
                var group = site.Find(path) ?? throw new PathNotFoundMIPException("No group " + path);
                var members = group.Properties.First(p => p.Key == "Members");
                members.Value = string.Join(";", members.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Concat(new[] { devicePath }).Distinct());
            }

            return new ServerTask(devicePath);
        }
    }
}
