/*
 * Holds one product release as a comparable version string, such as "23.3", plus its display name.
 */
namespace Telvonex.OptimizerCommon.Administration
{
    public class XProtectVersion
    {
        public XProtectVersion(string value, string niceName)
        {
            Value = value;
            NiceName = niceName;
        }

        public string Value { get; private set; }

        public string NiceName { get; private set; }
    }
}
