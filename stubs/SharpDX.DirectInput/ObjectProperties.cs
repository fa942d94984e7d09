// Stand-in for SharpDX.DirectInput, which is not served; this machine has no DirectInput and no game controller attached.
namespace SharpDX.DirectInput
{
    public class ObjectProperties
    {
        public InputRange Range { get; set; }
    }
}
