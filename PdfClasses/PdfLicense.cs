/*
 * Exposes a constant license key string through a read-only static property.
 */
namespace PdfClasses
{
	public static class PdfLicense
	{
		public static string License
		{
			get
			{
				return "YOUR-PDF-LIBRARY-LICENSE-KEY";
			}
		}
	}
}
