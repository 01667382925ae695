/*
 * Holds one channel row; Id is a public field, the rest are properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace OMInterfaces
{
    public class ChannelItem
    {
        public Guid Id;
        public string Name { get; set; }
        public string Channel { get; set; }

        public string Description { get; set; }

    }
}
