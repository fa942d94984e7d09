// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;
using VideoOS.Platform.DriverFramework.Managers;

namespace VideoOS.Platform.DriverFramework
{
    /// <summary>
    /// One driver instance for one hardware: holds the managers the host talks to. The driver's
    /// container sets its own managers; the event and command managers are the host's.
    /// </summary>
    public abstract class Container : IDisposable
    {
        protected Container(DriverDefinition definition)
        {
            Definition = definition;
            EventManager = new EventManager(this);
            CommandManager = new CommandManager(this);
        }

        public DriverDefinition Definition { get; }

        public ConnectionManager ConnectionManager { get; protected set; }

        public ConfigurationManager ConfigurationManager { get; protected set; }

        public StreamManager StreamManager { get; protected set; }

        public PlaybackManager PlaybackManager { get; protected set; }

        public EventManager EventManager { get; protected set; }

        public CommandManager CommandManager { get; }

        public virtual void Dispose()
        {
            ConnectionManager?.Close();
            (StreamManager as IDisposable)?.Dispose();
        }
    }
}
