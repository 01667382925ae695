/*
 * Maps a list of job options to a format Guid.
 */
namespace OMInterfaces
{
    public interface IFormat
    {
        Guid FormatId(List<JobOption> formatValues);
    }
}
