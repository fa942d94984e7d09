// Stand-in for SharpDX.DirectInput, which is not served; this machine has no DirectInput and no game controller attached.
namespace SharpDX.DirectInput
{
    public struct InputRange
    {
        public InputRange(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public int Minimum { get; }

        public int Maximum { get; }
    }
}
