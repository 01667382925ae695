/*
 * Holds one PC's printer settings; the id must be given when the object is created.
 */
namespace ServiceReferences;

public class PcSettings
{
    public required PrinterId PrinterId { get; init; }
    public IList<PrinterSetting> PrinterSettings { get; set; } = new List<PrinterSetting>();
}
