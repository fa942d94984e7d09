/*
 * Reads, writes and deletes named string and bool values, per user when isUserSpecific is true.
 * String reads default to null, while bool reads need an explicit default.
 */
namespace Telvonex.OptimizerCommon.Util
{
    public interface IRegistryService
    {
        string ReadString(string name, string defaultValue = null, bool isUserSpecific = false);
        void WriteString(string name, string value, bool isUserSpecific = false);
        bool ReadBool(string name, bool defaultValue, bool isUserSpecific = false);
        void WriteBool(string name, bool boolean, bool isUserSpecific = false);
        void DeleteValue(string name, bool isUserSpecific = false);
    }
}
