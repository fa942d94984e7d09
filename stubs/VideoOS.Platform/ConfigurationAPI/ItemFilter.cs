// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: which items of a type a
// hierarchy request keeps.
namespace VideoOS.ConfigurationAPI
{
    public class ItemFilter
    {
        public ItemFilter(string itemType, PropertyFilter[] propertyFilters = null)
        {
            ItemType = itemType;
            PropertyFilters = propertyFilters;
        }

        public string ItemType { get; }

        public PropertyFilter[] PropertyFilters { get; }
    }
}
