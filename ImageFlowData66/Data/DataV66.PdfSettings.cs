/*
 * Reads stored PDF input and output settings from the database and turns them into typed settings
 * values. Each method opens its own ImageFlowContext for one query and disposes it on return. Raw
 * nullable crop, colour-mode, DPI and archive codes become enums or numbers with fallbacks: None
 * for crop and colour mode, 300 for DPI. GetPdfSettings delegates to GetNewPdfSettings, which
 * builds the full settings object from a Pdf row and its Input.
 */
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.Pdf;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System.Data;
using static IfCommonData.Pdf.PdfCommonSettings;


namespace ImageFlowData66.Data
{
    public partial class DataV66 : IImageflowData
    {
        /// <summary>
        /// Returns the output's name and enabled flag, or null when no output has this id.
        /// </summary>
        public async Task<(string name, bool enable)?> CheckSaveToPath(Guid id)
        {
            await using ImageFlowContext db = new();
            // Projects only the two needed columns instead of loading the whole entity.
            var save = await db.Outputs.Where(p => p.Id == id)
                 .Select(p => new { p.Name, p.IsEnabled })
                 .FirstOrDefaultAsync();
            return save == null ? null : (save.Name, save.IsEnabled);
        }

        /// <summary>
        /// Returns None, None and 300 when no Pdf row belongs to the input; otherwise crop uses the
        /// same code mapping as GetNewPdfSettings, Cm is cast straight to PdfCmMode and a null Dpi
        /// becomes 300.
        /// </summary>
        public async Task<(PdfCrop crop, PdfCmMode cm, int dpi)> 
            GetPdfInputCropCmModeAsync(Guid id)
        {
            using ImageFlowContext db = new();
            Pdf? pdf = await db.Pdfs.FirstOrDefaultAsync(p => p.Input.Id == id);
            return pdf == null
                ? (PdfCrop.None, PdfCmMode.None, 300)
                : (pdf.Crop == null
                    ? PdfCrop.None
                    : pdf.Crop switch
                    {
                        1 => PdfCrop.AllBoxes
                        ,
                        2 => PdfCrop.CropBox
                        ,
                        3 => PdfCrop.TrimBox
                        ,
                        (int)PdfCrop.Bleed => PdfCrop.Bleed,
                        _ => PdfCrop.None,
                    }
                    , pdf.Cm == null
                        ? PdfCmMode.None
                        : (PdfCmMode)pdf.Cm.Value
                    , pdf.Dpi ?? 300);
        }

        public async Task<PdfInputSettings> GetPdfSettings(Guid id)
        {
            IPdfSettings input = await GetNewPdfSettings(id) ??
                throw new NullReferenceException("Cannot get pdf settings");
            // The cast holds because GetNewPdfSettings builds a PdfInputSettings.
            return (PdfInputSettings)input;
        }
        private async Task<IPdfSettings?> GetNewPdfSettings(Guid id)
        {
            IPdfSettings input = new PdfInputSettings();
            await using ImageFlowContext db = new();
            // Input is included because its Options, Folder, Name and ArchiveMode are read below.
            Pdf? pdf = await db.Pdfs
                .Include(p => p.Input)
                .FirstOrDefaultAsync(p => p.InputId == id);
            if (pdf == null)
                throw new NullReferenceException("Cannot get pdf settings");

            // A null Options value becomes the default of its type.
            input.OPTIONS = pdf.Input.Options.GetValueOrDefault();
            input.Folder = pdf.Input.Folder;
            input.Name = pdf.Input.Name;
            // Stored crop codes map as 1 AllBoxes, 2 CropBox, 3 TrimBox and Bleed's own value; null
            // and any other value become None, so unknown codes never fail.
            input.Crop = pdf.Crop == null
                                ? PdfCrop.None
                                : pdf.Crop switch
                {
                    1 => PdfCrop.AllBoxes
                    ,
                    2 => PdfCrop.CropBox
                    ,
                    3 => PdfCrop.TrimBox
                    ,
                    (int)PdfCrop.Bleed => PdfCrop.Bleed,
                    _ => PdfCrop.None,
                };
#pragma warning disable CS8629 // Тип, допускающий значение NULL, может быть null.
            // Only the Archive code keeps files archived; a null or any other stored code becomes
            // Delete.
            input.Delete =
                pdf.Input.ArchiveMode == (int)DeleteMode.Archive
                    ? DeleteMode.Archive
                    : DeleteMode.Delete;
#pragma warning restore CS8629 // Тип, допускающий значение NULL, может быть null.
            // Cm must exist before the mode and ICC file are written onto it.
            input.Cm = new();
            if (pdf.Cm == null)
                input.Cm.PdfCmMode = PdfCmMode.None;
            else
                input.Cm.PdfCmMode = (PdfCmMode)pdf.Cm;
            // A null Dpi yields 300, while a stored 150 stays 150.
            input.Dpi = pdf.Dpi ?? 300;
            input.Cm.IccFile = pdf.Profile;
            return input;
        }
    }
}
