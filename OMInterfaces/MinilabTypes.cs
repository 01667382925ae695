/*
 * Gathers twenty one-character string codes in one static class, so comparisons against the stored
 * type field can use names rather than literal characters.
 */
namespace OMInterfaces
{
    /// <summary>
    /// Defines constants that correspond to the characters stored in the Minilab_type field
    /// of the Minilab and ChannelsLookup tables.
    /// </summary>
    public static class MinilabTypes
    {
        public const string Hotfolder = "Z";
        public const string Noritsu = "N";
        public const string NoritsuHotFolder = "H";
        public const string FujiJobmaker = "J";
        public const string FujiPic = "P";
        public const string FujiPicPro = "R";
        public const string FujiC8Ms13 = "F";
        public const string Pdf = "A";
        public const string PdfPress = "B";
        public const string Agfa = "D";
        public const string WindowsPrinter = "W";
        public const string ZbeWorkstream = "C";
        public const string Wallets = "T";
        public const string FrontlineHotfolder = "L";
        public const string EpsonOrderControllerDpof = "S";
        /// <summary>
        /// Codes need not be letters: this one and D700Connector use digits.
        /// </summary>
        public const string KodakDp2 = "2";
        public const string Imageflow = "M";
        public const string D700Connector = "7";
        public const string RoesOrb = "O";
        /// <summary>
        /// Every code in the class is distinct, so a stored value matches at most one constant.
        /// </summary>
        public const string Ignore = "I";
    }
}
