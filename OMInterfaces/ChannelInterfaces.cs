/*
 * Static class that only nests the channel data interface, which saves channels and counts them by
 * minilab name or Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OMInterfaces
{
    public static class ChannelInterfaces
    {
        public interface IChannelData
        {
            Task<bool> SaveChannelsAsync(string minilabname, List<ChData> channellist);

            int ChannelCount(string minilabname);

            Task<int> ChannelCountAsync(Guid minilabId);
        }
    }
}
