// Stand-in for the SLD/SLD3000 controller devices: the settings file it reads its printers,
// page channels and page sizes from, and where it finds the program's status service.
namespace SldController
{
    public class SldControllerSettings
    {
        public string PcName { get; set; } = Environment.MachineName;
        public List<string> PcIps { get; set; } = new();
        public string AppHost { get; set; } = "127.0.0.1";
        public int AppPort { get; set; } = 9948;
        public int SldPort { get; set; } = 9941;
        public int Sld3000Port { get; set; } = 9943;
        public int PrintDelayMs { get; set; } = 200;
        public List<PrinterEntry> Printers { get; set; } = new();
        public List<PageChannelEntry> PageChannels { get; set; } = new();
        public string Sld3000Printer { get; set; } = string.Empty;
        public List<PageSpecificationEntry> PageSpecifications { get; set; } = new();
    }

    public class PrinterEntry
    {
        public string PrinterName { get; set; } = string.Empty;
        public string PrinterModel { get; set; } = string.Empty;
        public int PaperSources { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class PageChannelEntry
    {
        public string Printer { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public double HeightIn { get; set; }
        public double WidthIn { get; set; }
        public string PageName { get; set; } = string.Empty;
        public string Id { get; set; } = string.Empty;
        public bool HasBorder { get; set; }
        public int PageNumber { get; set; }
    }

    public class PageSpecificationEntry
    {
        public string Id { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public double WidthIn { get; set; }
        public double HeightIn { get; set; }
        public string PageName { get; set; } = string.Empty;
    }
}
