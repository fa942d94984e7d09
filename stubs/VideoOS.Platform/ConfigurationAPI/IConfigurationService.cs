// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.ConfigurationAPI
{
    public interface IConfigurationService
    {
        ConfigurationItem GetItem(string path);
        ConfigurationItem[] GetChildItems(string path);
        ConfigurationItem[] GetChildItemsHierarchy(string path, string[] itemTypes, ItemFilter[] itemFilters);
        ValidateResult ValidateItem(ConfigurationItem item);
        ValidateResult SetItem(ConfigurationItem item);
        ConfigurationItem InvokeMethod(ConfigurationItem item, string methodId);
        MethodInfo GetMethodInfo(string methodId);
    }
}
