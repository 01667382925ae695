/*
 * Counts, reads, inserts and deletes minilab channel rows by minilab name, row Guids or a
 * name-to-channel dictionary.
 */
namespace OMInterfaces
{
    public interface IChannel
    {
        int ChannelCount(string minilabname);
        List<ChannelItem> GetMlChannels(string minilabname);
        bool DeleteRows(string minilabName);
        bool DeleteRow(List<Guid> id);
        bool InsertRow(string name, string channel, string description);
        int AddRows(Dictionary<string, string> channel, string name);
    }
}
