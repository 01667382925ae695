/*
 * Looks up, adds, updates and deletes minilab channel format rows; deletions go by minilab and
 * channel name, one Guid or a list of Guids, and both add overloads return a Guid with a message
 * through an out parameter.
 */
namespace OMInterfaces.Interfaces
{
    public interface IMinilabChannel
    {
        /// <summary>
        /// Returns a string and passes minilab type, channel and option back through out
        /// parameters.
        /// </summary>
        string FindOutput(Guid id, out string mlType, out string channel, out byte? option);
        List<MinilabChannelLookup> GetFormats();

        MinilabChannelLookup GetFormat(Guid id);
        List<FormatDisplay> ChannelLookups();
        List<Guid> GetFormatIds();
        bool UpdateRowSourceMinilabChannel(Guid minilabChannelId ,string newChannel);
        bool DeleteFormat(string ml, string chName);

        bool DeleteFormat(Guid id);

        bool DeleteFormat(List<Guid> ids);
      
        Guid AddRowSourceMinilabChannel(List<JobOption> jobOptions, string minilabName, 
            string channel, CheckOption? options, out string message);

        Guid AddRowSourceMinilabChannel(string minilabName,
               string channel, byte? options,
               string surface, string border, string format,
               string businesscode, bool useBusinessName, out string message);
    }
}
