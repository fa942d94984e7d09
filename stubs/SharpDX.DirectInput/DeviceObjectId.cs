// Stand-in for SharpDX.DirectInput, which is not served; this machine has no DirectInput and no game controller attached.
namespace SharpDX.DirectInput
{
    public struct DeviceObjectId
    {
        public int Id { get; set; }

        public DeviceObjectTypeFlags Flags { get; set; }
    }
}
