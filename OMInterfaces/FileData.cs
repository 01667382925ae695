/*
 * Holds an image file's name, date text and pixel size.
 */
namespace OMInterfaces;

public class FileData
{
	public string Filename;
	public string ImageDate;
	public int PixelWidth;
	public int PixelHeight;
}
