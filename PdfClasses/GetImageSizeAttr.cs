using System.IO;

namespace PdfClasses
{
	/// <summary>
	/// File format the image is saved in.
	/// </summary>
	public enum FileFormat
	{
		/// <summary>
		/// File does not exist.
		/// </summary>
		Missing,

		/// <summary>
		/// File format is not implemented.
		/// </summary>
		Invalid,

		/// <summary>
		/// Jpg format
		/// </summary>
		Jpg,

		/// <summary>
		/// Png format
		/// </summary>
		Png,

		/// <summary>
		/// Tif format
		/// </summary>
		Tif,

		/// <summary>
		/// Pdf format
		/// </summary>
		Pdf,

		/// <summary>
		/// Ai format
		/// </summary>
		Ai,
	}

	/// <summary>
	/// Try to get some information of the image.
	/// </summary>
	public static class GetImageSizeAttr
	{
		/// <summary>
		/// Take the header and test against the header information offered by standardization.
		/// </summary>
		/// <param name="fileName">File to test.</param>
		/// <param name="retry">Number of retries if reading the file fails.</param>
		/// <returns>An image format enum.</returns>
		public static FileFormat GetImageFormat(string fileName, int retry = 5)
		{
			// A missing file is reported separately from an unreadable or unknown one.
			if (!File.Exists(fileName))
			{
				return FileFormat.Missing;
			}

			try
			{
				using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					try
					{
						var bytes = new byte[8];
						// A file shorter than 8 bytes leaves the rest zero, so only formats whose
						// signature fits in the bytes read can match.
						fileStream.Read(bytes, 0, 8);
						return IsImage(bytes);
					}
					catch (System.Exception)
					{
						return FileFormat.Invalid;
					}
					finally
					{
						fileStream.Close();
					}
				}
			}
			catch (IOException)
			{
				// An IOException, such as a locked file, is retried once per second; with the
				// default of 5 that is up to six attempts and about five seconds of waiting.
				if (retry <= 0)
				{
					return FileFormat.Invalid;
				}
				System.Threading.Thread.Sleep(1000);
				return GetImageFormat(fileName, retry - 1);
			}
			catch (System.Exception)
			{
				// Any other failure, such as denied access, is not retried.
				return FileFormat.Invalid;
			}
		}

		# region IMPLEMENTATION

		/// <summary>
		/// Collection of image schemos
		/// </summary>
		/// <param name="header">first 8 img bytes</param>
		/// <returns>which file image format?</returns>
		private static FileFormat IsImage(byte[] header)
		{
			// Checks run in this order and the first match wins; the PDF and Ai signatures share
			// their first byte.
			if (Equality(JpegHeader, header))
			{
				return FileFormat.Jpg;
			}
			if (Equality(PngHeader, header))
			{
				return FileFormat.Png;
			}
			if (Equality(TifHeader, header))
			{
				return FileFormat.Tif;
			}
			if (Equality(PdfHeader, header))
			{
				return FileFormat.Pdf;
			}
			if (Equality(AiHeader, header))
			{
				return FileFormat.Ai;
			}
			return FileFormat.Invalid;
		}

		private static readonly byte[] JpegHeader = new byte[] { 0xFF, 0xD8 };
		private static readonly byte[] PngHeader = new byte[] { 137, 80, 78, 71 };
		/// <summary>
		/// Only the big-endian TIFF byte order is recognised; little-endian TIFF files come back as
		/// Invalid.
		/// </summary>
		private static readonly byte[] TifHeader = new byte[] { 77, 77 };
		private static readonly byte[] PdfHeader = new byte[] { 0x25, 80, 68, 70 };
		private static readonly byte[] AiHeader = new byte[] { 0x25, 33, 80, 83 };

		private static bool Equality(byte[] refArray, byte[] testArray)
		{
			int i = 0;
			// Only the first refArray.Length bytes are compared, so the test array must be at
			// least that long.
			while ((i < refArray.Length) && (refArray[i] == testArray[i]))
			{
				i++;
			}

			if (i == refArray.Length)
			{
				return true;
			}

			return false;
		}

		private static short ReadLittleEndianInt16(this BinaryReader binaryReader)
		{
			byte[] bytes = new byte[sizeof(short)];

			for (int i = 0; i < sizeof(short); i += 1)
			{
				// The bytes are stored in reverse order before conversion, so the result depends
				// on the machine's byte order.
				bytes[(sizeof(short) - 1) - i] = binaryReader.ReadByte();
			}

			return System.BitConverter.ToInt16(bytes, 0);
		}
		#endregion
	}
}
