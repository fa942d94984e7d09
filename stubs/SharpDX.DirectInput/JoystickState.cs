// Stand-in for SharpDX.DirectInput, which is not served; this machine has no DirectInput and no game controller attached.
namespace SharpDX.DirectInput
{
    public class JoystickState
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int Z { get; set; }

        public int RotationZ { get; set; }

        public bool[] Buttons { get; } = new bool[128];
    }
}
