/*
 * Chooses a WPF ColorContext for a PDF colour-management mode. It uses the configured ICC file, a
 * fixed pixel-format context, or the AdobeRGB1998 profile in the Windows colour directory, and
 * returns null when no context applies.
 */
using IfCommonData.Pdf;
using System;
using System.IO;
using System.Windows.Media;

namespace PdfClasses
{
	public static class PdfCommonSettings
	{
		public static string GetAdobe()
		{
			string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
			string ret = Path.Combine(systemFolder, "spool", "drivers", "color", "AdobeRGB1998.icc");
			if (File.Exists(ret))
			{
				return ret;
			}
			return null;
		}

		public static ColorContext GetContext(PdfCm pdfCm)
		{
			ColorContext ret;
			switch (pdfCm.PdfCmMode)
			{
				case PdfCmMode.UseDirectDeviceIndependtColorSpaces:
					// An empty or missing ICC path falls back to a Bgr24 context rather than
					// throwing.
					if (!string.IsNullOrEmpty(pdfCm.IccFile) && File.Exists(pdfCm.IccFile))
					{
						ret = new ColorContext(new Uri(pdfCm.IccFile));
					}
					else
					{
						return new ColorContext(PixelFormats.Bgr24);
					}
					break;
				case PdfCmMode.UseOnlyCmykElements:
					ret = new ColorContext(PixelFormats.Bgra32);
					break;
				case PdfCmMode.PerformColorCorrection:
					{
						string adobe = GetAdobe();
						// GetAdobe returns null when the profile is absent.
						if (string.IsNullOrEmpty(adobe))
						{
							return null;
						}
						ret = new ColorContext(new Uri(adobe));
						break;
					}
				default:
					return null;
			}
			return ret;
		}
	}
}
