// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>The driver registers its commands here; the host runs them by id.</summary>
    public class CommandManager : ManagerBase
    {
        private readonly Dictionary<string, BaseCommand> commands = new Dictionary<string, BaseCommand>();

        public CommandManager(Container container) : base(container)
        {
        }

        public void RegisterCommand(string commandId, BaseCommand command)
        {
            lock (commands)
            {
                commands[commandId] = command;
            }
        }

        /// <summary>The host's call (a driver command message for a device of this hardware).</summary>
        public string Execute(string commandId, string deviceId, string parameter)
        {
            BaseCommand command;
            lock (commands)
            {
                if (!commands.TryGetValue(commandId, out command))
                {
                    throw new NotSupportedException("No driver command " + commandId);
                }
            }

            return command.Execute(deviceId, parameter);
        }
    }
}
