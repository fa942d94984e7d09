using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.SystemControl
{
    public interface ISystemManager
    {
        int ConnectionCount { get; }

        Task<ICollection<Machine>> RequestMachineListAsync(TimeSpan wait);
    }

    public delegate Module ModuleInfoCallback();

    public enum ModuleType
    {
        /// <summary>
        /// The current module running on the server side is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The moduling running on the server side is the client Optimizer plug-ins.
        /// </summary>
        OptimizerClientPlugins,
        /// <summary>
        /// The moduling running on the server side is the Body Worn mobile integration.
        /// </summary>
        BodyWornExtension,
        /// <summary>
        /// The moduling running on the server side is the event plugin.
        /// </summary>
        EventPlugin,
        /// <summary>
        /// The moduling running on the server side is the metadata processor.
        /// </summary>
        MetadataProcessor,
        /// <summary>
        /// The moduling running on the server side is another tool.
        /// </summary>
        OtherTool
    }
}
