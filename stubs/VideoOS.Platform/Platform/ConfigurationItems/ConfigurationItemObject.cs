// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System.Linq;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>An item of the site's configuration read by path; Save writes name and enabled back.</summary>
    public abstract class ConfigurationItemObject
    {
        protected ConfigurationItemObject(string path)
        {
            Site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            Item = Site.Find(path) ?? throw new PathNotFoundMIPException("No item " + path);
            Path = Item.Path;
            Name = Item.DisplayName;
            Enabled = Item.EnableProperty?.Enabled ?? true;
        }

        internal VmsSite Site { get; }
        internal ConfigurationItem Item { get; }
        public string Path { get; }
        public string ParentPath => Item.ParentPath;
        public string Id => Value("Id");
        public string Name { get; set; }
        public string DisplayName => Name;
        public bool Enabled { get; set; }

        protected string Value(string key) => Item.Properties.FirstOrDefault(p => p.Key == key)?.Value;

        public virtual void Save()
        {
            lock (Site.Lock)
            {
                Item.DisplayName = Name;
                var name = Item.Properties.FirstOrDefault(p => p.Key == "Name");
                if (name != null)
                {
                    name.Value = Name;
                }

                if (Item.EnableProperty == null)
                {
                    Item.EnableProperty = new EnableProperty { DisplayName = "Enabled" };
                }

                Item.EnableProperty.Enabled = Enabled;
            }
        }
    }
}
