/*
 * Describes one module by type, version, display name and optional status, and maps module types
 * to localized display strings. The constructor prefers the localized name for the type and falls
 * back to a caller-supplied name only when no localized text exists for that type.
 */
using Telvonex.OptimizerCommon.Properties;
using System;
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    public class Module
    {
        public Module(ModuleType type, Version version, string name = null, string status = null)
        {
            Name = type.AsDisplayString();
            // AsDisplayString returns type.ToString() only from its default branch, so this test
            // detects a type without a resource entry and lets a non-empty caller name replace the
            // raw enum name.
            if (Name.Equals(type.ToString()) && !string.IsNullOrEmpty(name))
            {
                Name = name;
            }

            Type = type;
            Version = version;
            Status = status;
        }

        public string Name { get; }
        public ModuleType Type { get; }
        public Version Version { get; }        
        public string Status { get; }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Status))
            {                
                return $"{Name} ({Version})";
            }
            return $"{Name} ({Version}) - {Status}";
        }
    }

    internal static class ModuleTypeDescription
    {
        /// <summary>
        /// Extension method on ModuleType; any enum value without a listed case returns its own
        /// name.
        /// </summary>
        public static string AsDisplayString(this ModuleType type)
        {
            switch (type)
            {
                case ModuleType.Unknown:
                    return Resources.ModuleTypeUnknownPlugin;
                case ModuleType.OptimizerClientPlugins:
                    return Resources.ModuleTypeClientPlugins;
                case ModuleType.BodyWornExtension:
                    return Resources.ModuleTypeBodyWornExtension;
                case ModuleType.EventPlugin:
                    return Resources.ModuleTypeEventServerPlugin;
                case ModuleType.MetadataProcessor:
                    return Resources.ModuleTypeMetadataProcessor;
                default:
                    return type.ToString();
            }

        }
    }
}
