/*
 * Printer option flags, each a distinct power of two so several can combine with bitwise OR.
 */
using System;

namespace ImageInterfaces.IccProfiles;

[Flags]
public enum WinPrinterMode
{ None = 0, Invert = 1, Fill = 2, CropMarks = 4, Split = 8, Borderless = 0x10 }
