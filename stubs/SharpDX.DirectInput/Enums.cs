// Stand-in for SharpDX.DirectInput, which is not served; this machine has no DirectInput and no game controller attached.
using System;

namespace SharpDX.DirectInput
{
    public enum DeviceClass
    {
        All = 0,
        GameControl = 4,
    }

    public enum DeviceEnumerationFlags
    {
        AllDevices = 0,
        AttachedOnly = 1,
    }

    public enum DeviceType
    {
        Joystick = 20,
    }

    [Flags]
    public enum CooperativeLevel
    {
        NonExclusive = 2,
        Background = 8,
    }

    [Flags]
    public enum DeviceObjectTypeFlags
    {
        Axis = 3,
    }
}
