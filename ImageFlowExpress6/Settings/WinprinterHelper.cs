/*
 * Static helpers behind the Windows printer settings. They open the printer's own setup dialog
 * through DevModeSetup to get DEVMODE bytes and media details, turn these into page entries, and
 * save printers and pages through the data store. EditWinPrinterPage changes an existing page only
 * in memory, and SaveWinPrinterPage is the call that persists a page. AddWinPrinterPage asks for a
 * name that is unique among the supplied pages and saves the new page itself.
 */
using DpofOutput.Dpof;
using ErrorReporter;
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.WinPrinter;
using ImageFlowData66.Data;
using InputBox;
using Serilog;
using SettingsUserControls.WinPrinter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using UserReg;
using WinPrinter;

namespace ImageFlowExpress6.Settings
{
    public class WinprinterHelper
    {
        public static async Task<bool> SaveWinPrinter(WinPrinterViewData winPrinterViewData)
        {
            IImageflowData data = new DataV66();
            // Returns true only when the data store reports that the printer settings were
            // updated.
            if (await data.UpdateWinPrinterAsync(winPrinterViewData.GetWinPrinterSetting()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static async Task<bool> SaveWinPrinterPage(Guid outputId, WinPrinterPageViewData selectedWinPrinterPageViewData)
        {
            IImageflowData data = new DataV66();
            return await data.AddEditWinPrinterPageAsync(outputId,selectedWinPrinterPageViewData);
        }

        public static bool EditWinPrinterPage(WinPrinterPageViewData selectedWinPrinterPageViewData, WinPrinterViewData winPrinterViewData, Window owner)
        {
            byte[] devMode = selectedWinPrinterPageViewData.DevModeBytes;
            // The current DEVMODE bytes are passed in so the dialog starts from the page's
            // existing settings. A null result returns false and leaves the page unchanged.
            byte[]? pDevMode = DevModeSetup.PrinterSetup(winPrinterViewData.PrinterName, devMode, owner, out MediaParameter? mediaParameter, out int devModeSchema);
            if (null == pDevMode)
            {
                return false;
            }

            PrintQueue printQueue = DevModeSetup.GetPrintQueue(winPrinterViewData.PrinterName);
            // The page is updated only when the print queue is found. Its size comes from a print
            // ticket built from the new bytes, using the queue's schema version.
            if (null != printQueue)
            {
                PrintTicket printTicket = DevModeSetup.GetPrintTicket(pDevMode, winPrinterViewData.PrinterName, printQueue.ClientPrintSchemaVersion);
                selectedWinPrinterPageViewData.DevModeBytes = pDevMode;
                // Each dimension is copied only if the ticket provides it; otherwise the old value
                // stays.
                if (printTicket.PageMediaSize.Width.HasValue) selectedWinPrinterPageViewData.Width96 = printTicket.PageMediaSize.Width.Value;
                if (printTicket.PageMediaSize.Height.HasValue) selectedWinPrinterPageViewData.Height96 = printTicket.PageMediaSize.Height.Value;
                selectedWinPrinterPageViewData.Schema = devModeSchema;
            }
            return true;
        }

        public static async Task<WinPrinterPageViewData?> AddWinPrinterPage(string selectedPrinter, Window owner, Guid outputId, IList<WinPrinterPageViewData> pages)
        {

            byte[]? pDevMode;
            MediaParameter? mediaParameter;
            int devModeSchema;

            try
            {
                pDevMode = DevModeSetup.PrinterSetup(selectedPrinter, owner, out mediaParameter, out devModeSchema);
                if (null == pDevMode) return null;
            }
            catch (Exception)
            {
                MessageBox.Show("Error encountered while accessing printer properties", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            // Without media details no page size can be set, so no page is created.
            if (null == mediaParameter)
            {
                MessageBox.Show("Error encountered while accessing printer page size", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            IImageflowData data = new DataV66();
            // The page number is fetched once before the naming loop, so a retry after a duplicate
            // name keeps the same number.
            int pageNumber = await data.GetNextPageNumber();
            double dpi = 300;
            InputBox.Input inputBox;
            // The loop repeats only after a duplicate name; every other outcome returns.
            while (true)
            {
                inputBox = new InputBox.Input("Page settings name", "Enter a descriptive name for this setup", 20);
                // The name box is prefilled with the media parameter's text.
                inputBox.InputItem = mediaParameter.ToString();
                if (inputBox.ShowDialog() == true)
                {
                    string name = inputBox.InputItem;
                    // The duplicate check is an exact, case-sensitive match against the supplied
                    // pages list.
                    if (pages.Where(p => p.Name == inputBox.InputItem).Any())
                    {
                        MessageBox.Show("That name is already defined, try again", "Duplicate", MessageBoxButton.OK, MessageBoxImage.Information);
                        continue;
                    }

                    WinPrinterPageViewData newPage = new WinPrinterPageViewData()
                    {
                        DevModeBytes = pDevMode,
                        WinPrinterId = outputId,
                        Id = Guid.NewGuid(),
                        Name = name,
                        Height96 = mediaParameter.Height96,
                        Width96 = mediaParameter.Width96,
                        Borderless = mediaParameter.Borderless,
                        RealHeight96 = mediaParameter.RealHeight96,
                        RealWidth96 = mediaParameter.RealWidth96,
                        Duplex = mediaParameter.Duplex,
                        PageNumber = pageNumber,
                        Dpi = dpi,
                        Schema = devModeSchema
                    };

                    // The page is returned only after the data store accepts it. A failed save
                    // shows an error and returns null without asking again.
                    if (await data.AddEditWinPrinterPageAsync(outputId, newPage))
                    {
                        return newPage;
                    }
                    else
                    {
                        MessageBox.Show("Error encountered while setting printer page size", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return null;
                    }
                }
                else
                {
                    // Cancelling the name dialog returns null, and nothing is saved.
                    return null;
                }
            }
        }
    }
}
