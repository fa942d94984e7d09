using System;
using System.Drawing;

namespace Telvonex.OptimizerCommon.UI.Util {
    /// <summary>
    /// Contain static methods for manipulating the RGB values of an Image.
    /// </summary>
    internal static class ImageManipulator {

        /// <summary>
        /// Change brightness of an image.
        /// </summary>
        /// <param name="image">Image to manipulate.</param>
        /// <param name="factor">Factor by which to manipulate the image's brightness.
        /// A number > 1 will brighten the image while a number lower will darken it.</param>
        /// <returns>A manipulated copy of the input image.</returns>
        public static Image AdjustBrightness(Image image, double factor) {
            var bitmap = new Bitmap(image);
            for (var x = 0; x < bitmap.Width; x++) {
                for (var y = 0; y < bitmap.Height; y++) {
                    var pixel = bitmap.GetPixel(x, y);
                    if (pixel.A > 0) {
                        var newR = (int)(factor * pixel.R);
                        var newG = (int)(factor * pixel.G);
                        var newB = (int)(factor * pixel.B);
                        if (newR > 255) newR = 255;
                        if (newG > 255) newG = 255;
                        if (newB > 255) newB = 255;
                        var newColor = Color.FromArgb(pixel.A, newR, newG, newB);
                        bitmap.SetPixel(x, y, newColor);
                    }
                }
            }
            return bitmap;
        }
        /// <summary>
        /// Colorize image with a single color, keeping each pixel's alpha.
        /// </summary>
        /// <param name="image">Image to manipulate.</param>
        /// <param name="color">Color to colorize image by.</param>
        /// <returns>The input image, manipulated in place.</returns>
        public static Image Colorize(Image image, Color color) {
            var bitmap = (Bitmap)image;
            for (var x = 0; x < bitmap.Width; x++) {
                for (var y = 0; y < bitmap.Height; y++) {
                    var pixel = bitmap.GetPixel(x, y);
                    if (pixel.A > 0) {
                        var newColor = Color.FromArgb(pixel.A, color.R, color.G, color.B);
                        bitmap.SetPixel(x, y, newColor);
                    }
                }
            }
            return bitmap;
        }
        /// <summary>
        /// Colorize an image based on a source color and a target color. Only the parts of the image that are similar enough to the source
        /// color are replaced.
        /// </summary>
        /// <param name="image">Image to manipulate.</param>
        /// <param name="srcColor">Color to compare against when manipulating pixels.</param>
        /// <param name="destColor">Color to replace the pixels with if similar enough.</param>
        /// <param name="treshold">Differences below this value are accepted as similar. 0 accepts nothing and values above 1 accept any color value.</param>
        /// <returns>The input image, manipulated in place.</returns>
        public static Image Colorize(Image image, Color srcColor, Color destColor, float treshold) {
            var bitmap = (Bitmap)image;
            for (var x = 0; x < bitmap.Width; x++) {
                for (var y = 0; y < bitmap.Height; y++) {
                    var pixel = bitmap.GetPixel(x, y);
                    if (pixel.A > 0) {
                        var compareDiff = (Math.Abs(pixel.R - srcColor.R) + Math.Abs(pixel.G - srcColor.G) + Math.Abs(pixel.B - srcColor.B)) /
                             (255f * 3);
                        if (compareDiff < treshold) {
                            var newColor = Color.FromArgb(pixel.A, destColor.R, destColor.G, destColor.B);
                            bitmap.SetPixel(x, y, newColor);
                        }
                    }
                }
            }
            return bitmap;
        }
    }
}
