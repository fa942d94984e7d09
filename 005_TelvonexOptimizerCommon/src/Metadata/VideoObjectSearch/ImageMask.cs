/*
 * Records which cells of a fixed 32 by 32 grid are covered, using normalized image coordinates
 * clamped into the grid. A mask is created empty or from a selection, then points and rectangles
 * mark cells. IsOverlapping tests whether two masks share any marked cell.
 */
using System;
using System.Collections;
using System.Linq;
using VideoOS.Platform.Search.FilterValues;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [System.ComponentModel.Localizable(false)]
    public class ImageMask
    {
        private static int dimension = 32;
        private readonly BitArray mask;

        private ImageMask(BitArray mask)
        {
            this.mask = mask;
        }

        public static ImageMask Create()
        {
            return new ImageMask(new BitArray(dimension * dimension));
        }

        public static ImageMask CreateFromSelection(RegionSelection selection)
        {
            // The selection must use the same grid, since its mask string is read one character
            // per cell in row-major order.
            if (selection.Size.Width != dimension || selection.Size.Height != dimension)
            {
                throw new ArgumentException("Selection size doesn't match");
            }
            var maskData = new BitArray(dimension * dimension);
            int pos = 0;
            foreach (var c in selection.Mask.ToCharArray())
            {
                maskData.Set(pos++, c == '0');
            }
            return new ImageMask(maskData);
        }

        public void AddArea(Rectangle rectangle)
        {
            // Upper bounds are exclusive cells, so a rectangle narrower than one cell marks
            // nothing: Left 0.50 and Right 0.53 both map to cell 16.
            for (int t = ToDimension(rectangle.Top); t < ToDimension(rectangle.Bottom); t++)
            {
                for (int l = ToDimension(rectangle.Left); l < ToDimension(rectangle.Right); l++)
                {
                    var index = dimension * t + l;
                    mask.Set(index, true);
                }
            }
        }

        public void AddPoint(Point point)
        {
            var x = ToDimension(point.X);
            var y = ToDimension(point.Y);
            var index = dimension * y + x;
            mask.Set(index, true);
        }

        public bool ContainsPoint(Point point)
        {
            var x = ToDimension(point.X);
            var y = ToDimension(point.Y);
            var index = dimension * y + x;
            return mask[index];
        }

        public bool IsOverlapping(ImageMask imageMask)
        {
            // And runs on a copy of the other mask's bits, so neither mask is changed; both always
            // hold 1024 bits.
            return new BitArray(imageMask.mask).And(mask).Cast<bool>().Any(x => x);
        }

        private int ToDimension(double normalizedValue)
        {
            // Scales a 0..1 value to a cell index and clamps it: 0.5 gives 16, 1.0 gives 32
            // clamped to 31, -0.2 gives -6 clamped to 0.
            return Math.Max(0, Math.Min(dimension - 1, (int)(dimension * normalizedValue)));
        }
    }
}
