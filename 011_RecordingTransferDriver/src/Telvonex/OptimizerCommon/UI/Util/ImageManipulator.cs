/*
 * Pixel-by-pixel color edits on images, scaling brightness or recoloring, that skip fully
 * transparent pixels and keep each pixel's alpha.
 */
using System;
using System.Drawing;

namespace Telvonex.OptimizerCommon.UI.Util
{
	static class ImageManipulator
	{
		public static Image AdjustBrightness(Image image, double factor)
		{
			// Works on a copy, so the caller's image is untouched; both Colorize overloads instead
			// cast and edit the passed image in place.
			Bitmap bitmap = new Bitmap(image);
			for (int x = 0; x < bitmap.Width; x++)
			{
				for (int y = 0; y < bitmap.Height; y++)
				{
					Color color = bitmap.GetPixel(x, y);
					if (color.A > 0)
					{
						// Each channel is scaled and capped at 255: factor 1.5 turns R 200 into
						// 300, stored as 255.
						int red = (int)(factor * color.R);
						int green = (int)(factor * color.G);
						int blue = (int)(factor * color.B);
						if (red > 255)
							red = 255;
						if (green > 255)
							green = 255;
						if (blue > 255)
							blue = 255;
						Color newColor = Color.FromArgb(color.A, red, green, blue);
						bitmap.SetPixel(x, y, newColor);
					}
				}
			}
			return bitmap;
		}

		public static Image Colorize(Image image, Color color)
		{
			var bmp = (Bitmap)image;
			for (int x = 0; x < bmp.Width; x++)
			{
				for (int y = 0; y < bmp.Height; y++)
				{
					Color pixelColor = bmp.GetPixel(x, y);
					if (pixelColor.A > 0)
					{
						Color targetColor = Color.FromArgb(pixelColor.A, color.R, color.G, color.B);
						bmp.SetPixel(x, y, targetColor);
					}
				}
			}
			return bmp;
		}

		public static Image Colorize(Image image, Color srcColor, Color destColor, float treshold)
		{
			var bmp = (Bitmap)image;
			for (int x = 0; x < bmp.Width; x++)
			{
				for (int y = 0; y < bmp.Height; y++)
				{
					Color pixelColor = bmp.GetPixel(x, y);
					// Distance is the sum of channel differences over 765, the largest possible
					// sum, giving 0 to 1: pixel (100,100,100) against source (110,90,100) gives
					// 20/765 ≈ 0.026, recolored when treshold is 0.05.
					if (pixelColor.A > 0 && (Math.Abs(pixelColor.R - srcColor.R) + Math.Abs(pixelColor.G - srcColor.G) + Math.Abs(pixelColor.B - srcColor.B)) / 765f < treshold)
					{
						Color targetColor = Color.FromArgb(pixelColor.A, destColor.R, destColor.G, destColor.B);
						bmp.SetPixel(x, y, targetColor);
					}
				}
			}
			return bmp;
		}
	}
}
