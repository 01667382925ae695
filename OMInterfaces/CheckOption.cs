/*
 * Declares shared enums for check options, image status, index printing, sorting and message
 * status.
 */
namespace OMInterfaces
{
    /// <summary>
    /// Flags, so values combine bitwise: Duplex | Border is 3, and None is 0.
    /// </summary>
    [Flags]
    public enum  CheckOption
    {
        None = 0,

        Duplex = 0b00000001,

        Border = 0b00000010
    }

    public enum ImageEnum
    {
        OK,
        MissingProfile,
        CorruptProfile,
        Error,
        Missing,
        IoError,
        Ignore
    }

    public enum IndexPrint
    {
        None,
        FirstId,
        LastId,
        FirstIndex,
        LastIndex

    }

    public enum ImageSortingDate
    {
        None,
        
        SortFile=8,
        
        /// <summary>
        /// 8 and 0x10 are separate bits, distinct from SortReverse's 0x20.
        /// </summary>
        SortDate=0x10
    }

    public enum ImageSortingDirection
    {
        SortAscending,
        SortReverse =0x20
        
    }

    public enum MessageStatus
    {
        Ok,
        Error
    }
}
