/*
 * Holds the fields of a hello exchange: module type, its display name, version and optional
 * status.
 */
using System;
using System.ComponentModel;


namespace Telvonex.OptimizerCommon.SystemControl.Communication.Hello
{
    [Localizable(false)]
    internal class HelloMessageData
    {
        public HelloMessageData(ModuleType moduleType, Version moduleVersion, string status = null)
        {
            // Derived from the type here, so the name is never read from the message itself.
            ModuleName = ModuleTypeDescription.AsDisplayString(moduleType);
            KnownModuleType = moduleType;
            ModuleVersion = moduleVersion;
            Status = status;
        }

        public string ModuleName { get; }
        public ModuleType KnownModuleType { get; }
        public Version ModuleVersion { get; }
        public string Status { get; }
        
        public override string ToString()
        {
            return string.Format("Module: {0} ({1})", ModuleName, ModuleVersion);
        }
    }
}
