/*
 * Describes the settings database the program reads and writes: inputs, outputs, the settings of
 * each input and output type, print counts and channel lookups. Most members are awaitable, but
 * GetInputDelete, both GetTotalPrintCount overloads and GetLookupsWithChannelsList are
 * synchronous. Inputs and outputs are reached by Guid and in some members by name. Channel lookups
 * are kept per pair of input name and output name.
 */
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using IfCommonData.Matching;
using IfCommonData.Minilabs;
using IfCommonData.Pdf;
using IfCommonData.Sld;
using IfCommonData.WinPrinter;

namespace IfCommonData;

/// <summary>
/// The settings database as the program reaches it: inputs and outputs, their settings, print
/// counts and channel lookups. ImageFlowData66.Data.DataV66 implements it.
/// </summary>
public interface IImageflowData
{
    /// <summary>
    /// What a Windows printer page (channel) prints with: the printer, the page's driver settings
    /// and its page and image size in inches.
    /// </summary>
    public class WinPrintSetting
    {
        /// <summary>
        /// The page's driver settings as raw bytes.
        /// </summary>
        public byte[]? devModeItem;
        public int schema;
        public string? selectedPrinter;
        public string? pageName;
        public double widthIn;
        public double heightIn;
        /// <summary>
        /// Nullable, unlike the page size; SaveImageSizeAsync also takes nullable inches.
        /// </summary>
        public double? imageWidthIn;
        public double? imageHeightIn;
    }

    Task<IList<MinilabInput>> Inputs();
    Task<IList<MinilabOutput>> Outputs();
    Task<bool> RenameMinilabAsync(bool isInput, string name, string newName);
    Task<bool> SetIsEnabledAsync(string name, bool mode);
    Task<string?> GetInputFolderAsync(string name);
    Task<string?> GetInputFolderAsync(Guid id);
    /// <summary>
    /// Returns a success flag with a string. SetOutputFolderAsync instead returns a nullable bool.
    /// </summary>
    Task<(bool, string)> SetInputFolderAsync(Guid id, string folder);
    Task<bool?> SetOutputFolderAsync(Guid id, string folder);
    DeleteMode GetInputDelete(Guid id);

    /// <summary>
    /// The overload without a name takes no minilab; the other is for the minilab named by
    /// minilabName.
    /// </summary>
    int? GetTotalPrintCount();
    int? GetTotalPrintCount(string minilabName);
    Task<int> ChangePrintCountAsync(string minilabname, int count);

    Task<HotFolderSettings> GetHotFolderSettings(Guid id);
    Task<bool> SetHotFolderSettingsAsync(Guid inputId, HotFolderSettings hotFolderSettings);
    Task<HotFolderSettings> GetHotFolderSizeSettings(Guid id);
    Task<HotfolderSort> GetHotFolderSizeSortMode(Guid id);
    Task<bool> SetHotFolderSizeSettingsAsync(Guid inputId, HotFolderSettings hotFolderSettings);
    Task<NoritsuHotFolderSettings> GetNoritsuHotFolderSettingsAsync(Guid id);
    Task<bool> UpdateHotFolderSettings(Guid inputId, NoritsuHotFolderSettings noritsuHotFolderSettings);
    /// <summary>
    /// Returns the delete flag and order header as a named tuple, with no settings object.
    /// </summary>
    Task<(bool deleteOnSuccess, string orderHeader)> GetFujiC8ParseSettings(Guid id);
    Task<FujiC8Settings?> GetFujiC8Settings(Guid id);
    Task<bool> SetFujiC8SettingsAsync(Guid id, FujiC8Settings fujiC8Settings);
    Task<PdfInputSettings> GetPdfSettings(Guid id);
    /// <summary>
    /// Takes the interface, so any IPdfSettings implementation such as PdfInputSettings can be
    /// passed.
    /// </summary>
    Task<bool> SavePdfSettings(Guid id, PdfCommonSettings.IPdfSettings pdfSettings);
    Task<bool> SaveImageFlowXmlSettingsAsync(Guid id, XmlSettings xmlSettings);

    Task<SurelabSettings> GetOrderController(Guid outputId);
    Task<bool> UpdateOrderControllerAsync(Guid outputId, SurelabSettings surelabSettings);
    Task<OrderControllerSettings> GetOrderControllerPrintAsync(Guid outputId);
    Task<SldData> GetSldSettings(Guid id);
    Task<bool> SaveSldSettings(SldData sldSettings);
    Task<Sld3000Data> GetSld3000Settings(Guid id);
    Task<bool> SaveSld3000Settings(Sld3000Data sld3000Settings);
    Task<DpofSettings?> GetDpofSettingsAsync(Guid id);
    /// <summary>
    /// Returns a nullable Guid instead of a success flag.
    /// </summary>
    Task<Guid?> AddDpofOutputAsync(Guid id, DpofSettings dpofViewData);

    Task<WinPrinterSetting?> WinprinterSettingAsync(Guid outputId);
    Task<bool> UpdateWinPrinterAsync(WinPrinterSetting winPrinterSetting);
    Task<bool> DeleteWinPrinterAsync(Guid id);
    Task<int> GetNextPageNumber();
    Task<bool> AddEditWinPrinterPageAsync(Guid outputId, WinPrinterPageViewData pageViewData);
    Task<bool> DeleteWinPrinterPageAsync(Guid pageId);
    Task<bool> SaveImageSizeAsync(Guid id, double? widthIn, double? heightIn);
    Task<WinPrintSetting?> GetWinPrintSettings(Guid channelId);

    /// <summary>
    /// Replaces the lookups of one input and output pair and returns a nullable count.
    /// </summary>
    Task<int?> UpdateLookupsAsync(string inputName, string outputName, IList<MatchChannelLookupBase> matchChannelLookups);
    /// <summary>
    /// Returns a ValueTask of a nullable list. GetLookupsWithChannelsList below reads the same pair
    /// synchronously and returns a non-null list.
    /// </summary>
    ValueTask<List<MatchChannelLookupBase>?> GetLookupsAsync(string inputName, string outputName);
    IList<MatchChannelLookupBase> GetLookupsWithChannelsList(string inputName, string outputName);
    /// <summary>
    /// Names are looked up by a minilab model string, such as a type code.
    /// </summary>
    Task<IList<string>> InputNamesAlternateAsync(string minilabModel);
    Task<IList<string>> OutputNamesAlternateAsync(string minilabModel);
}
