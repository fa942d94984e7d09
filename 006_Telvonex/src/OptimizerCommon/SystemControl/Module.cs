/*
 * Describes one module reported by a host: its type, version and optional status, plus a display
 * name derived from the type.
 */
using System;
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    internal class Module
    {
        public string Name { get; }

        public ModuleType Type { get; }

        public Version Version { get; }

        public string Status { get; }

        public Module(ModuleType type, Version version, string name = null, string status = null)
        {
            Name = type.AsDisplayString();
            // When the display string equals the enum name, meaning the type has no resource
            // mapping, a non-empty supplied name replaces it. Mapped types ignore the name
            // argument.
            if (Name.Equals(type.ToString()) && !String.IsNullOrEmpty(name))
            {
                Name = name;
            }
            Type = type;
            Version = version;
            Status = status;
        }

        public override string ToString()
        {
            if (String.IsNullOrEmpty(Status))
            {
                return string.Format("{0} ({1})", Name, Version);
            }
            return string.Format("{0} ({1}) - {2}", Name, Version, Status);
        }
    }
}
