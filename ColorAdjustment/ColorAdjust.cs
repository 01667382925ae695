/*
 * Shifts the colour balance, density and contrast of 24- and 32-bit BGR bitmaps, and the density
 * and contrast of Gray8 bitmaps, by rewriting each channel byte. The red, green and blue offsets
 * are centred on their mean, so a shift common to all three cancels out, and density is then added
 * to every channel. Each byte passes through CalcAdjust, which applies a cubic contrast curve
 * around the 127.5 midpoint and then a colour shift that is strongest at midtones and zero at 0 or
 * 255. The value-returning Adjust builds a new bitmap from its input. The ref overload recomputes
 * from an untouched original into an existing WriteableBitmap, so repeated calls never stack.
 * AdjustNonSRgb wraps the first path in colour-context conversions.
 */
using ImageInterfaces;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ColorAdjustment
{
	public static class ColorAdjust
	{
		/// <summary>
		/// 127.5 is half the 0..255 range, and its square, 16256.25, normalises both curves so
		/// their effect reaches zero at the ends.
		/// </summary>
		private const double HalfRangeSquared = 127.5 * 127.5;
		public static BitmapSource? Adjust(BitmapSource? bitmapImage, AdjustValuesEventArgs? adjustValues, bool freeze, out string? msg)
		{
			// Missing or unset values return the input bitmap itself, unadjusted and with no
			// message.
			if (adjustValues == null || !adjustValues.IsSet)
			{
				msg = null;
				return bitmapImage;
			}
			return Adjust(bitmapImage, adjustValues.Density, adjustValues.Red, adjustValues.Green, adjustValues.Blue, adjustValues.Contrast, freeze, out msg);
		}
		public static void Adjust(ref WriteableBitmap? bitmapImage, BitmapSource? bitmapImageOriginal, AdjustValuesEventArgs? adjustValues)
		{
			if (bitmapImage == null)
			{
				return;
			}
			if (adjustValues == null)
			{
				return;
			}
			Adjust(ref bitmapImage, bitmapImageOriginal, adjustValues.Density, adjustValues.Red, adjustValues.Green, adjustValues.Blue, adjustValues.Contrast, adjustValues.Reset);
		}
		private static WriteableBitmap? Adjust(BitmapSource? bitmapImage, sbyte denAdjust, sbyte redAdjust, sbyte greenAdjust, sbyte blueAdjust, sbyte contrast, bool freeze, out string? msg)
		{
			if (bitmapImage!.Format != PixelFormats.Bgr24 && bitmapImage.Format != PixelFormats.Bgr32 && bitmapImage.Format != PixelFormats.Bgra32)
			{
				msg = "Invalid format";
				return new WriteableBitmap(bitmapImage);
			}
			msg = null;
			// Example: red 6, green 0 and blue 0 average 2, giving red 4, green -2 and blue -2; a
			// density of 3 then makes them 7, 1 and 1.
			var colorAvg = (redAdjust + greenAdjust + blueAdjust) / 3.0;
			var redPre = redAdjust - colorAvg;
			var greenPre = greenAdjust - colorAvg;
			var bluePre = blueAdjust - colorAvg;
			if (denAdjust != 0)
			{
				redPre = redPre + denAdjust;
				greenPre = greenPre + denAdjust;
				bluePre = bluePre + denAdjust;
			}

			var bitWidth = bitmapImage.Format.BitsPerPixel;
			// Rows are packed with no padding: a 101-pixel Bgr24 row is (2424 + 7) / 8 = 303
			// bytes. This lets the loop below walk the whole buffer in fixed pixel steps.
			var lineWidth = (bitmapImage.PixelWidth * bitWidth + 7) / 8;
			var increment = bitWidth / 8;
			var pixels = new byte[bitmapImage.PixelHeight * lineWidth];
			bitmapImage.CopyPixels(pixels, lineWidth, 0);
			int colorMove;
			// Two color formats supported.
			switch (bitWidth)
			{
			case 24: // Encoded as BGR
				colorMove = 3;
				break;
			case 32:
				colorMove = 4;
				break;
			default:
				return null;
			}

			// Bytes come in B, G, R order, and the fourth byte of a 32-bit pixel is stepped over
			// and kept.
			for (int currentPixel = 0; currentPixel < pixels.Length; currentPixel += colorMove)
			{
				var currR = pixels[currentPixel + 2];
				var currG = pixels[currentPixel + 1];
				var currB = pixels[currentPixel];
				pixels[currentPixel] = CalcAdjust(currB, bluePre, contrast);
				pixels[currentPixel + 1] = CalcAdjust(currG, greenPre, contrast);
				pixels[currentPixel + 2] = CalcAdjust(currR, redPre, contrast);
			}

			try
			{
				// Constructing from the source gives a bitmap of the same size and format, whose
				// pixels are then replaced with the adjusted buffer.
				var result = new WriteableBitmap(bitmapImage);
				result.WritePixels(new Int32Rect(0, 0, result.PixelWidth, result.PixelHeight), pixels, result.PixelWidth * increment, 0);
				if (freeze)
				{
					// Freezing makes the result immutable, so it can be handed to another thread.
					result.Freeze();
				}
				return result;
			}
			catch (OutOfMemoryException ex)
			{
				// A failure to build the bitmap comes back as null with a message rather than as
				// an exception.
				msg = "Out of memory";
				return null;
			}
			catch (Exception ex)
			{
				msg = "Bitmap error";
				return null;
			}
			finally
			{
				pixels = null;
			}
		}
		/// <summary>
		/// Pixels are always read from the original, so each call starts from the unadjusted image.
		/// Because the buffer is laid out from the original, the target must share its width,
		/// height and bytes per pixel.
		/// </summary>
		private static void Adjust(ref WriteableBitmap? bitmapImage, BitmapSource? bitmapImageOriginal, sbyte denAdjust, sbyte redAdjust, sbyte greenAdjust, sbyte blueAdjust, sbyte contrast, bool reset)
		{
			if (bitmapImageOriginal!.Format != PixelFormats.Bgr24 && bitmapImage!.Format != PixelFormats.Bgr32 && bitmapImage.Format != PixelFormats.Bgra32)
			{
				if (bitmapImageOriginal.Format == PixelFormats.Gray8)
				{
					AdjustGray8(ref bitmapImage, bitmapImageOriginal, denAdjust, contrast, reset);
					return;
				}
				bitmapImage = new WriteableBitmap(bitmapImageOriginal);
			}
			var colorAvg = (redAdjust + greenAdjust + blueAdjust) / 3.0;
			var redPre = redAdjust - colorAvg;
			var greenPre = greenAdjust - colorAvg;
			var bluePre = blueAdjust - colorAvg;
			if (denAdjust != 0)
			{
				redPre = redPre + denAdjust;
				greenPre = greenPre + denAdjust;
				bluePre = bluePre + denAdjust;
			}

			var bitWidth = bitmapImageOriginal.Format.BitsPerPixel;
			var lineWidth = (bitmapImageOriginal.PixelWidth * bitWidth + 7) / 8;
			var increment = bitWidth / 8;
			var pixels = new byte[bitmapImageOriginal.PixelHeight * lineWidth];
			bitmapImageOriginal.CopyPixels(pixels, lineWidth, 0);
			int colorMove;
			// Two color formats supported.
			switch (bitWidth)
			{
			case 24: // Encoded as BGR
				colorMove = 3;
				break;
			case 32:
				colorMove = 4;
				break;
			default:
				return;
			}

			// With reset, the original bytes are written back unchanged, which clears any earlier
			// adjustment.
			if (!reset)
			{
				for (int currentPixel = 0; currentPixel < pixels.Length; currentPixel += colorMove)
				{
					var currR = pixels[currentPixel + 2];
					var currG = pixels[currentPixel + 1];
					var currB = pixels[currentPixel];
					pixels[currentPixel] = CalcAdjust(currB, bluePre, contrast);
					pixels[currentPixel + 1] = CalcAdjust(currG, greenPre, contrast);
					pixels[currentPixel + 2] = CalcAdjust(currR, redPre, contrast);
				}
			}
			bitmapImage!.WritePixels(new Int32Rect(0, 0, bitmapImage.PixelWidth, bitmapImage.PixelHeight), pixels, bitmapImage.PixelWidth * increment, 0);
		}
		/// <summary>
		/// Gray8 has a single channel, so only density and contrast apply, and density is used
		/// directly as the offset.
		/// </summary>
		private static void AdjustGray8(ref WriteableBitmap? bitmapImage, BitmapSource? bitmapImageOriginal, sbyte denAdjust, sbyte contrast, bool reset)
		{
			double colorAvg = 0;
			if (denAdjust != 0)
			{
				colorAvg += denAdjust;
			}

			var bitWidth = bitmapImageOriginal!.Format.BitsPerPixel;
			var lineWidth = (bitmapImageOriginal.PixelWidth * bitWidth + 7) / 8;
			var pixels = new byte[bitmapImageOriginal.PixelHeight * lineWidth];
			bitmapImageOriginal.CopyPixels(pixels, lineWidth, 0);
			int colorMove;
			switch (bitWidth)
			{
			case 8:
				colorMove = 1;
				break;
			case 24: // Encoded as BGR
				colorMove = 3;
				break;
			case 32:
				colorMove = 4;
				break;
			default:
				return;
			}

			if (!reset)
			{
				for (int currentPixel = 0; currentPixel < pixels.Length; currentPixel += colorMove)
				{
					var currRGB = pixels[currentPixel];
					pixels[currentPixel] = CalcAdjust(currRGB, colorAvg, contrast);
				}
			}
			// The stride is the packed row width, which for 8 bits is the pixel width.
			bitmapImage!.WritePixels(new Int32Rect(0, 0, bitmapImage.PixelWidth, bitmapImage.PixelHeight), pixels, lineWidth, 0);
		}
		/// <summary>
		/// The image is converted from its own colour context into the Bgr24 context, adjusted
		/// without freezing, then converted back. A FileFormatException from the first conversion
		/// leaves the image unconverted, but it is still adjusted and converted back. Other
		/// exceptions propagate.
		/// </summary>
		public static BitmapSource? AdjustNonSRgb(BitmapSource? bitmapImage, ColorContext? sourceContext, AdjustValuesEventArgs adjustValues, out string? msg)
		{
			BitmapSource? convertedSource;
			try
			{
				convertedSource = GetConvertedSource(bitmapImage, sourceContext, new ColorContext(PixelFormats.Bgr24));
			}
			catch (FileFormatException ex)
			{
				convertedSource = bitmapImage;
			}
			catch (Exception ex)
			{
				throw;
			}

			BitmapSource? adjustedSource = Adjust(convertedSource, adjustValues, false, out msg);
			return GetConvertedSource(adjustedSource, new ColorContext(PixelFormats.Bgr24), sourceContext);
		}
		/// <summary>
		/// Example with no contrast and an offset of 6: byte 128 sits 0.5 above the midpoint, the
		/// colour shift is about -6, and 0.5 - 6 + 127.5 rounds to 122. Pure 0 and 255 are kept as
		/// they are, and other results are clamped to 0..255.
		/// </summary>
		private static byte CalcAdjust(byte currentValue, double adjustValue, double contrastValue)
		{
			if (currentValue == 0 || currentValue == 255)
			{
				return currentValue;
			}

			//Contrast
			var preColor = currentValue - 127.5;
			if (contrastValue != 0)
			{
				preColor = CalcContrast(preColor, contrastValue);
			}

			// Color
			var adjust = 0.0;
			if (adjustValue != 0)
			{
				adjust = CalcColor(preColor, adjustValue);
			}

			// Math.Round uses banker's rounding by default, so a half such as 122.5 becomes 122.
			var rounded = Math.Round(preColor + adjust + 127.5);
			if (rounded < 0.0)
			{
				rounded = 0.0;
			}
			else if (rounded > 255.0)
			{
				rounded = 255.0;
			}
			return (byte)rounded;
		}
		private static double CalcColor(double offsetValue, double adjustValue)
		{
			// The shift is -adjustValue at the midpoint and 0 at either end, so positive offsets
			// darken that channel's midtones and negative ones lighten them.
			return adjustValue / HalfRangeSquared * ((offsetValue * offsetValue) - HalfRangeSquared);
		}
		private static double CalcContrast(double offsetValue, double adjustValue)
		{
			// The endpoints ±127.5 map to themselves, and the slope at the midpoint is 1 +
			// contrast × 16256.25 / 1,000,000. Contrast 36 gives about 1.585, so byte 178 (offset
			// 50.5) ends up about 75.42 from the midpoint, which is 203.
			adjustValue = -adjustValue / 1000000.0;
			return Math.Pow(offsetValue, 3.0) * adjustValue + offsetValue * (1.0 - HalfRangeSquared * adjustValue);
		}
		private static BitmapSource? GetConvertedSource(BitmapSource? bitmapImage, ColorContext? sourceContext, ColorContext? destContext)
		{
			// ColorConvertedBitmap properties can only be set between BeginInit and EndInit. The
			// output is always Bgr24, so any alpha channel is dropped.
			ColorConvertedBitmap bitmap = new ColorConvertedBitmap();
			bitmap.BeginInit();
			bitmap.DestinationFormat = PixelFormats.Bgr24;
			bitmap.Source = bitmapImage;
			bitmap.SourceColorContext = sourceContext;
			bitmap.DestinationColorContext = destContext;

			bitmap.EndInit();
			return bitmap;
		}
	}
}
