/*
 * Holds the PDF output settings edited in the UI: folder, name, dpi, crop, delete mode and
 * colour-management mode. The CommunityToolkit source generator turns each [ObservableProperty]
 * field into a public property that raises change notifications. An instance is created empty or
 * from an IPdfSettings, duplicated with Copy, and compared with Equals over the same six values.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.Enums;
using IfCommonData.Pdf;
using PdfClasses;

namespace PdfSetupOutput
{
    public partial class PdfViewData : ObservableObject, IEquatable<PdfViewData>
    {
        public PdfViewData()
        {
        }

        public PdfViewData(IfCommonData.Pdf.PdfCommonSettings.IPdfSettings pdfSettings)
        {
            Dpi = pdfSettings.Dpi;
            Name = pdfSettings.Name;
            Delete = pdfSettings.Delete;
            PdfCrop = pdfSettings.Crop;
            PdfCmMode = pdfSettings.Cm.PdfCmMode;
            Folder = pdfSettings.Folder;
        }

        /// <summary>
        /// This is evaluated on every read rather than stored, and is true whenever GetAdobe
        /// returns a non-null value.
        /// </summary>
        public bool IsAdobe => PdfClasses.PdfCommonSettings.GetAdobe() != null;

        public PdfViewData Copy()
        {
            return new PdfViewData
                   {
                       Delete    = Delete,
                       Dpi       = Dpi,
                       Name      = Name,
                       PdfCrop   = PdfCrop,
                       PdfCmMode = PdfCmMode,
                       Folder    = Folder,
                   };
        }

        public bool Equals(PdfViewData other)
        {
            if (other == null)
                return false;
            // Folder is compared ignoring case under the invariant culture, while every other
            // value must match exactly.
            if (!string.Equals(other.Folder, Folder, StringComparison.InvariantCultureIgnoreCase)) return false;
            if (other.Delete != Delete) return false;
            if (other.Dpi != Dpi) return false;
            if (other.Name != Name) return false;
            if (other.PdfCrop != PdfCrop) return false;
            if (other.PdfCmMode != PdfCmMode) return false;
            return true;
        }

        /// <summary>
        /// Folder has no initializer and stays null until it is set, unlike Name, which starts as
        /// an empty string.
        /// </summary>
        [ObservableProperty]
        private string _folder;

        [ObservableProperty]
        private string _name = string.Empty;

        [ObservableProperty]
        private int _dpi;

        [ObservableProperty]
        private PdfCrop _pdfCrop;

        [ObservableProperty]
        private DeleteMode _delete;

        /// <summary>
        /// New instances default to the Converted mode.
        /// </summary>
        [ObservableProperty]
        private PdfCmMode _pdfCmMode = PdfCmMode.Converted;
    }
}
