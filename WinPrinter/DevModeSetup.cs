/*
 * Lets a user edit a printer's settings in the driver's own document properties dialog, and
 * returns the result as DEVMODE bytes plus a few facts about the chosen page. Each PrinterSetup
 * overload finds the print queue by full name. It takes either the queue's default print ticket or
 * a ticket converted from stored DEVMODE bytes, and hands it to PrinterDevmode. PrinterDevmode
 * converts the ticket to DEVMODE, shows the dialog owned by the given WPF window and converts the
 * edited bytes back. The updated ticket then feeds GetMediaParameter. The DeviceCapabilities
 * helpers list duplex, color, resolutions, paper bins and media types for a printer and its port,
 * each by a first call that counts entries and a second that fills a buffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WinPrinter
{
    public static partial class DevModeSetup
    {
        /// <summary>
        /// Queries one capability of a printer driver; with a null output buffer it returns the
        /// entry count, and a negative value signals an error that Marshal.GetLastWin32Error then
        /// describes.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true)]
        static extern int DeviceCapabilities([MarshalAs(UnmanagedType.LPStr)] string device, string port, DeviceCapabilitiesFlags capability, IntPtr outputBuffer, IntPtr deviceMode);

        /// <summary>
        /// The wide-character entry point that shows or fills a driver's DEVMODE; fMode selects
        /// buffer input, prompting and buffer output.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesW", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, [MarshalAs(UnmanagedType.LPWStr)] string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

        /// <summary>
        /// Converts stored DEVMODE bytes back to a print ticket for the named queue; the converter
        /// is disposed after the single conversion.
        /// </summary>
        public static PrintTicket GetPrintTicket(byte[] myDevMode, string fullName, int clientPrintSchemaVersion)
        {
            using (var converter = new PrintTicketConverter(fullName, clientPrintSchemaVersion))
            {
                return converter.ConvertDevModeToPrintTicket(myDevMode);
            }
        }

        /// <summary>
        /// Opens the driver dialog starting from the printer's default ticket. Returns the DEVMODE
        /// the user accepted, or null with mediaParameter null and schemaNumber 0 when the dialog
        /// does not return OK. An unknown printer name throws inside
        /// GetDefaultPrintTicketFromPrinter before the null check here.
        /// </summary>
        public static byte[] PrinterSetup(string printerName, Window window, out MediaParameter mediaParameter, out int schemaNumber)
        {
            PrintQueue printQueue;
            var ticket = GetDefaultPrintTicketFromPrinter(printerName, out printQueue);

            if (ticket == null || printQueue == null)
            {
                throw new Exception("Cannot get data");
            }

            // PrinterDevmode replaces ticket with the edited one, so the media parameter below
            // describes what the user chose rather than the default.
            var myDevMode = PrinterDevmode(ref ticket, printQueue, window);
            if (myDevMode == null)
            {
                // The queue is no longer needed once the dialog has run, so both returns dispose
                // it.
                printQueue.Dispose();
                mediaParameter = null;
                schemaNumber = 0;
                return null;
            }

            // Callers need this version to turn the returned bytes back into a ticket, as
            // GetPrintTicket(byte[], string, int) does.
            schemaNumber = printQueue.ClientPrintSchemaVersion;
            mediaParameter = GetMediaParameter(ticket, printQueue);
            printQueue.Dispose();
            return myDevMode;
        }

        /// <summary>
        /// Same flow as the first overload, but the dialog starts from previously returned DEVMODE
        /// bytes; here an unknown printer name leaves printQueue null and ends in the generic
        /// exception.
        /// </summary>
        public static byte[] PrinterSetup(string printerName, byte[] devMode, Window window, out MediaParameter mediaParameter, out int schemaNumber)
        {
            PrintQueue printQueue;
            var ticket = GetPrintTicket(devMode, printerName, out printQueue);

            if (ticket == null || printQueue == null)
            {
                throw new Exception("Cannot get data");
            }

            var myDevMode = PrinterDevmode(ref ticket, printQueue, window);
            if (myDevMode == null)
            {
                printQueue.Dispose();
                mediaParameter = null;
                schemaNumber = 0;
                return null;
            }

            schemaNumber = printQueue.ClientPrintSchemaVersion;

            mediaParameter = GetMediaParameter(ticket, printQueue);
            printQueue.Dispose();
            return myDevMode;
        }

        /// <summary>
        /// Full names of local and connected queues, copied into a list before the collection is
        /// disposed.
        /// </summary>
        public static IList<string> GetPrinterNames()
        {
            using (var printQueueCollection = GetPrintQueueCollection())
            {
                return printQueueCollection.Select(printer => printer.FullName).ToList();
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the queue's full name; null when none matches.
        /// </summary>
        public static PrintQueue GetPrintQueue(string selectedPrinter)
        {
            return GetPrintQueueCollection().Where(pqs => pqs.FullName == selectedPrinter).FirstOrDefault();
        }

        #region Support search tools
        /// <summary>
        /// Reports whether the driver supports duplex and color. A capability result of 1 sets the
        /// flag, while 0 leaves it false. A negative result stops early, putting the Win32 message
        /// plus device and port into strError.
        /// </summary>
        private static bool GetProperties(string strDeviceName, string strPort, out bool bDuplex, out bool bColor, out string strError)
        {
            int iRet;
            strError = "";
            bDuplex = false;
            bColor = false;

            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_DUPLEX, IntPtr.Zero, IntPtr.Zero);

            if (iRet < 0)   
            {
                strError = new Win32Exception(Marshal.GetLastWin32Error()).Message + "[" + strDeviceName + ": " + strPort +  "]";
                return false;
            }

            if (iRet == 1)  
                bDuplex = true;
            else           
                bDuplex = false;

            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_COLORDEVICE, IntPtr.Zero, IntPtr.Zero);

            if (iRet < 0)  
            {
                strError = new Win32Exception(Marshal.GetLastWin32Error()).Message + "[" + strDeviceName + ": " + strPort + "]";
                return false;
            }

            if (iRet == 1)   
                bColor = true;
            else            
                bColor = false;

            return true;    
        }

        /// <summary>
        /// Each resolution entry is a pair of 4-byte LONGs (x, y), and the x value of each entry is
        /// read. For example, 3 resolutions need a 24-byte buffer and reads happen at offsets 0, 8
        /// and 16.
        /// </summary>
        private static bool GetDpi(string strDeviceName, string strPort, out ArrayList dpis, out string strError)
        {
            int iRet;
            strError = "";
            dpis = new ArrayList();

            // The first call, with no buffer, gives the number of resolution entries; the second
            // fills a buffer sized for that many.
            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_ENUMRESOLUTIONS, IntPtr.Zero, IntPtr.Zero);
            IntPtr ptr = Marshal.AllocHGlobal(iRet * 8);
            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_ENUMRESOLUTIONS, ptr, IntPtr.Zero);

            if (iRet < 0) 
            {
                strError = new Win32Exception(Marshal.GetLastWin32Error()).Message + "[" + strDeviceName + ": " + strPort + "]";
                return false;
            }

            long lPtr = ptr.ToInt64();
            for (int i = 0; i < iRet; i++)
            {
                dpis.Add(Marshal.ReadInt32(new IntPtr(lPtr + (i * 8))));
            }

            Marshal.FreeHGlobal(ptr);    

            return true;   
        }

        private static bool GetBins(string strDeviceName, string strPort, out ArrayList BinNr, out ArrayList BinName, out string strError)
        {
            int iRet;
            strError = "";
            BinNr = new ArrayList();
            BinName = new ArrayList();

            // Bin numbers are 16-bit values, so 3 bins need 6 bytes, read at offsets 0, 2 and 4.
            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_BINS, IntPtr.Zero, IntPtr.Zero);
            IntPtr ptr = Marshal.AllocHGlobal(iRet * 2);
            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_BINS, ptr, IntPtr.Zero);

            if (iRet < 0)  
            {
                strError = new Win32Exception(Marshal.GetLastWin32Error()).Message + "[" + strDeviceName + ": " + strPort + "]";
                return false;    
            }

            long lPtr = ptr.ToInt64();
            for (int i = 0; i < iRet; i++)
            {
                BinNr.Add(Marshal.ReadInt16(new IntPtr(lPtr + (i * 2))));
            }

            Marshal.FreeHGlobal(ptr);

            // Bin names sit in fixed 24-byte slots, each read as an ANSI string; 3 names take 72
            // bytes at offsets 0, 24 and 48.
            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_BINNAMES, IntPtr.Zero, IntPtr.Zero);
            ptr = Marshal.AllocHGlobal(iRet * 24);
            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_BINNAMES, ptr, IntPtr.Zero);

            if (iRet < 0)  
            {
                strError = new Win32Exception(Marshal.GetLastWin32Error()).Message + "[" + strDeviceName + ": " + strPort + "]";
                return false;    
            }

            lPtr = ptr.ToInt64();
            for (int i = 0; i < iRet; i++)
            {
                BinName.Add(Marshal.PtrToStringAnsi(new IntPtr(lPtr + (i * 24))));
            }

            Marshal.FreeHGlobal(ptr);

            return true;    
        }

        /// <summary>
        /// Lists the driver's media type ids and names. Unlike the other helpers, a failed counting
        /// call returns false with strError left empty.
        /// </summary>
        private static bool GetPapers(string strDeviceName, string strPort, out ArrayList mediaTypes, out ArrayList mediaTypeNames, out string strError)
        {
            int iRet;
            strError = "";
            mediaTypes = new ArrayList();
            mediaTypeNames = new ArrayList();

            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_MEDIATYPES, IntPtr.Zero, IntPtr.Zero);
            if (iRet < 0)
            {
                return false;
            }

            // Media type ids are 4-byte values and the names below take fixed 64-byte slots, so 2
            // types need 8 bytes of ids and 128 bytes of names.
            IntPtr ptr = Marshal.AllocHGlobal(iRet * 4);
            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_MEDIATYPES, ptr, IntPtr.Zero);

            if (iRet < 0)  
            {
                strError = new Win32Exception(Marshal.GetLastWin32Error()).Message + "[" + strDeviceName + ": " + strPort + "]";
                return false;    
            }

            long lPtr = ptr.ToInt64();
            for (int i = 0; i < iRet; i++)
            {
                mediaTypes.Add(Marshal.ReadInt32(new IntPtr(lPtr + (i * 4))));
            }

            Marshal.FreeHGlobal(ptr);

            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_MEDIATYPENAMES, IntPtr.Zero, IntPtr.Zero);
            ptr = Marshal.AllocHGlobal(iRet * 64);
            iRet = DeviceCapabilities(strDeviceName, strPort, DeviceCapabilitiesFlags.DC_MEDIATYPENAMES, ptr, IntPtr.Zero);

            if (iRet < 0)  
            {
                strError = new Win32Exception(Marshal.GetLastWin32Error()).Message + "[" + strDeviceName + ": " + strPort + "]";
                return false;    
            }

            lPtr = ptr.ToInt64();
            for (int i = 0; i < iRet; i++)
            {
                mediaTypeNames.Add(Marshal.PtrToStringAnsi(new IntPtr(lPtr + (i * 64))));
            }

            Marshal.FreeHGlobal(ptr);

            return true;    
        }
        #endregion Support search tools

        /// <summary>
        /// Combines the ticket's page width and height with the imageable extent the printer
        /// reports for that ticket, plus its duplex and borderless settings. Returns null when the
        /// ticket leaves width or height unset.
        /// </summary>
        private static MediaParameter GetMediaParameter(PrintTicket printTicket, PrintQueue printQueue)
        {
            var printerCapabilities = printQueue.GetPrintCapabilities(printTicket);
            if (printTicket.PageMediaSize.Width != null)
            {
                if (printTicket.PageMediaSize.Height != null)
                {
                    return new MediaParameter(printTicket.PageMediaSize.Width.Value,
                                              printTicket.PageMediaSize.Height.Value,
                                              printerCapabilities.PageImageableArea.ExtentWidth,
                                              printerCapabilities.PageImageableArea.ExtentHeight,
                                              printTicket.Duplexing,
                                              printTicket.PageBorderless);
                }
            }
            return null;
        }

        /// <summary>
        /// Shows the driver's document properties dialog for the ticket and writes the edited
        /// settings back through the ref parameter, whatever the dialog result. The DEVMODE array
        /// is pinned so the driver can read and overwrite it in place through the one pointer
        /// passed as both input and output.
        /// </summary>
        private static byte[] PrinterDevmode(ref PrintTicket selectedPrintQueuePrintTicket, PrintQueue selectedPrintQueue, Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            using (PrintTicketConverter printTicketConverter = new PrintTicketConverter(selectedPrintQueue.FullName, selectedPrintQueue.ClientPrintSchemaVersion))
            {
                byte[] devMode = printTicketConverter.ConvertPrintTicketToDevMode(selectedPrintQueuePrintTicket, BaseDevModeType.UserDefault);
                GCHandle pinnedArray = GCHandle.Alloc(devMode, GCHandleType.Pinned);
                IntPtr devModePtr = pinnedArray.AddrOfPinnedObject();

                // A call with mode 0 and no buffers only asks for the size of the driver's
                // DEVMODE; the value is not used.
                DocumentProperties(IntPtr.Zero, IntPtr.Zero, selectedPrintQueue.FullName, IntPtr.Zero, IntPtr.Zero, 0);
                var result = DocumentProperties(handle, IntPtr.Zero, selectedPrintQueue.FullName, devModePtr, devModePtr, 14); // DM_IN_BUFFER | DM_IN_PROMPT | DM_OUT_BUFFER

                // The ticket is rebuilt from whatever bytes the dialog left in the array.
                selectedPrintQueuePrintTicket = printTicketConverter.ConvertDevModeToPrintTicket(devMode);
                pinnedArray.Free();
                printTicketConverter.Dispose();
                // With the prompt flag the call returns 1 when the user confirms; any other result
                // yields null.
                return result == 1 ? devMode : null;
            }
        }

        /// <summary>
        /// Maps each bin number to its name for the printer's port. A missing port, an error text
        /// from GetBins or lists of unequal length throw, and a repeated bin number makes
        /// Dictionary.Add throw.
        /// </summary>
        private static Dictionary<short, string> GetSources(string printerName)
        {
            var strPort = GetPrinterPort(printerName);
            if (strPort == null)
            {
                throw new Exception("Invalid printer");
            }


            GetBins(printerName, strPort, out ArrayList BinNr, out ArrayList BinName, out string strError);
            if (!string.IsNullOrWhiteSpace(strError))
            {
                throw new Exception("Error while getting paper list");
            }

            if (!BinNr.Count.Equals(BinName.Count))
            {
                throw new Exception("Invalid paper list");
            }

            var result = new Dictionary<short, string>();
            for (int i = 0; i < BinNr.Count; i++)
            {
                // Entries are boxed shorts from ReadInt16, which unbox into short?.
                var nr = (short?)BinNr[i];
                var name = (string)BinName[i];
                if (nr.HasValue && name != null)
                {
                    result.Add(nr.Value, name);
                }
            }
            return result;
        }

        /// <summary>
        /// Same mapping for media types, except that a failed count in GetPapers yields an empty
        /// dictionary instead of an exception.
        /// </summary>
        private static Dictionary<int, string> GetMedia(string printerName)
        {
            var strPort = GetPrinterPort(printerName);
            if (strPort == null)
            {
                throw new Exception("Invalid printer");
            }

            var gotResult = GetPapers(printerName, strPort, out ArrayList mediaTypes, out ArrayList mediaTypeNames, out string strError);
            if (!gotResult)
            {
                return new Dictionary<int, string>();
            }

            if (!string.IsNullOrWhiteSpace(strError))
            {
                throw new Exception("Error while getting paper list");
            }

            if (!mediaTypes.Count.Equals(mediaTypeNames.Count))
            {
                throw new Exception("Invalid paper list");
            }

            var result = new Dictionary<int, string>();
            for (int i = 0; i < mediaTypes.Count; i++)
            {
                var nr = (int?)mediaTypes[i];
                var name = (string)mediaTypeNames[i];
                if (nr.HasValue && name != null)
                {
                    result.Add(nr.Value, name);
                }
            }
            return result;
        }

        /// <summary>
        /// The port name of the printer's queue, as DeviceCapabilities takes it; null when no
        /// queue has this full name.
        /// </summary>
        private static string GetPrinterPort(string printerName)
        {
            using (var printQueue = GetPrintQueue(printerName))
            {
                return printQueue?.QueuePort?.Name;
            }
        }

        /// <summary>
        /// Queues on the local print server, both local ones and connections to shared printers.
        /// </summary>
        private static PrintQueueCollection GetPrintQueueCollection()
        {
            using (PrintServer printServer = new PrintServer())
            {
                EnumeratedPrintQueueTypes[] enumerationFlags = { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections };
                return printServer.GetPrintQueues(enumerationFlags);
            }
        }

        /// <summary>
        /// Converts a ticket to DEVMODE bytes based on the named printer's user default settings.
        /// </summary>
        private static byte[] GetDevMode(PrintTicket selectedPrintQueuePrintTicket, string name, int clientPrintSchemaVersion)
        {
            using (PrintTicketConverter printTicketConverter = new PrintTicketConverter(name, clientPrintSchemaVersion))
            {
                return printTicketConverter.ConvertPrintTicketToDevMode(selectedPrintQueuePrintTicket, BaseDevModeType.UserDefault);
            }
        }

        /// <summary>
        /// Looks up the queue by full name and converts DEVMODE bytes to its ticket; null when no
        /// queue matches.
        /// </summary>
        private static PrintTicket GetPrintTicket(byte[] myDevMode, string printerName)
        {
            var printQueue = GetPrintQueue(printerName);
            if (printQueue == null)
            {
                return null;
            }
            return new PrintTicketConverter(printQueue.FullName, printQueue.ClientPrintSchemaVersion).ConvertDevModeToPrintTicket(myDevMode);
        }

        /// <summary>
        /// Same as above, but also hands out the queue so PrinterSetup can reuse it and then
        /// dispose it.
        /// </summary>
        private static PrintTicket GetPrintTicket(byte[] myDevMode, string printerName, out PrintQueue printQueue)
        {
            printQueue = GetPrintQueue(printerName);
            if (printQueue == null)
            {
                return null;
            }

            return new PrintTicketConverter(printQueue.FullName, printQueue.ClientPrintSchemaVersion).ConvertDevModeToPrintTicket(myDevMode);
        }

        /// <summary>
        /// Finds the queue by full name and returns its default ticket; no match throws instead of
        /// returning null.
        /// </summary>
        private static PrintTicket GetDefaultPrintTicketFromPrinter(string fullName, out PrintQueue printQueue)
        {
            using (var printQueueCollection = GetPrintQueueCollection())
            {
                var printer = printQueueCollection.Where(p => p.FullName == fullName).FirstOrDefault();
                printQueue = printer ?? throw new Exception("Invalid print queue");
                return printQueue.DefaultPrintTicket;
            }
        }
    }
}
