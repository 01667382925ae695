/*
 * Converts an input image file to an output file using the given adjust values.
 */
namespace ImageInterfaces.ColorConvert;

public interface IImageProcessor
{
    FileData ProcessImage(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues);
}
