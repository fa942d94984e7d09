/*
 * Maps five ModuleType values to localized resource strings. Any other value falls back to its
 * enum name, and Module treats that fallback as the signal to accept a caller-supplied name
 * instead.
 */
namespace Telvonex.OptimizerCommon.SystemControl
{
    internal static class ModuleTypeDescription
    {
        public static string AsDisplayString(this ModuleType type)
        {
            switch (type)
            {
                case ModuleType.Unknown: return ResourcesCommon.ModuleTypeUnknownPlugin;
                case ModuleType.OptimizerClientPlugins: return ResourcesCommon.ModuleTypeClientPlugins;
                case ModuleType.BodyWornExtension: return ResourcesCommon.ModuleTypeBodyWornExtension;
                case ModuleType.EventPlugin: return ResourcesCommon.ModuleTypeEventServerPlugin;
                case ModuleType.MetadataProcessor: return ResourcesCommon.ModuleTypeMetadataProcessor;
                default:
                    return type.ToString();
            }
        }
    }
}
