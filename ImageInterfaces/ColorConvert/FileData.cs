/*
 * Pairs a file name with a pixel width and height, both zero until assigned.
 */
namespace ImageInterfaces.ColorConvert;
public class FileData
{
    public string Filename;
    public int PixelWidth;
    public int PixelHeight;
    public FileData(string filename)
    {
        Filename = filename;
    }
}
