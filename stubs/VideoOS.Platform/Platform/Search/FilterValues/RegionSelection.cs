// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Drawing;

namespace VideoOS.Platform.Search.FilterValues
{
    /// <summary>A region drawn on a grid: one character per cell, row by row, '0' for a selected cell.</summary>
    public class RegionSelection
    {
        public RegionSelection(Size size, string mask)
        {
            Size = size;
            Mask = mask;
        }

        public Size Size { get; }
        public string Mask { get; }
    }
}
