/*
 * Pairs a media number with a surface name, both fixed at construction.
 */
namespace ServiceReferences;

public class MediaPaperSurface(int mediaNumber, string mediaSurface)
{
    public int MediaNumber { get; } = mediaNumber;
    public string MediaSurface { get; } = mediaSurface;
}
