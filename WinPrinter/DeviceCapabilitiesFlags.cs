/*
 * Capability codes passed to DeviceCapabilities; each member asks the driver for one kind of list
 * or value.
 */
using System;

namespace WinPrinter
{
    [Flags]
    public enum DeviceCapabilitiesFlags : short
    {
        DC_FIELDS = 1,
        DC_PAPERS = 2,
        DC_BINS = 6,
        DC_DUPLEX = 7,
        DC_BINNAMES = 12,
        DC_ENUMRESOLUTIONS = 13,
        DC_PAPERNAMES = 16,
        DC_COLORDEVICE = 32,
        DC_MEDIATYPENAMES = 34,
        DC_MEDIATYPES = 35
    }
}
