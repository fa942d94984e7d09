// Stand-in for SharpDX.DirectInput, which is not served; this machine has no DirectInput and no game controller attached.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    /// <summary>An acquired joystick. As none is ever enumerated here, one made for an instance id reads as a centred stick with no button pressed.</summary>
    public class Joystick : IDisposable
    {
        private readonly Dictionary<int, ObjectProperties> properties = new Dictionary<int, ObjectProperties>();

        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
            Information = new DeviceInstance { InstanceGuid = instanceGuid, InstanceName = string.Empty, Type = DeviceType.Joystick };
        }

        public DeviceInstance Information { get; }

        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel level)
        {
        }

        public IList<DeviceObjectInstance> GetObjects()
        {
            return new List<DeviceObjectInstance>();
        }

        public ObjectProperties GetObjectPropertiesById(DeviceObjectId objectId)
        {
            if (!properties.TryGetValue(objectId.Id, out var objectProperties))
            {
                properties[objectId.Id] = objectProperties = new ObjectProperties();
            }

            return objectProperties;
        }

        public void Acquire()
        {
        }

        public void Poll()
        {
        }

        public JoystickState GetCurrentState()
        {
            return new JoystickState();
        }

        public void Dispose()
        {
        }
    }
}
