// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.ConfigurationAPI
{
    public class Property
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string DisplayName { get; set; }
        public string ValueType { get; set; } = "String";
        public ValueTypeInfo[] ValueTypeInfos { get; set; }
        public bool IsSettable { get; set; } = true;
    }
}
