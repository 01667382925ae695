/*
 * Holds backprint settings: each line data object carries a type, a date format, custom text and a
 * list of per-line settings, where each setting pairs an A value and texts with a derived B value.
 */
namespace OMInterfaces.Backprint
{
    public class BackprintLineData
    {
        public IList<BackprintLineSetting> LineSettings { get; set; }

        public string Customtext { get; set; }

        public string Dateformat { get; set; }

        public byte Type { get; set; }
    }

    public class BackprintLineSetting
    {
        public byte Line { get; set; }

        public byte LineAValue { get; set; }

        /// <summary>
        /// Max minus LineAValue, e.g. 40 - 15 = 25; a LineAValue above Max wraps, 45 giving 251.
        /// </summary>
        public byte LineBValue => (byte)(Max - LineAValue);

        public string LineAText { get; set; }

        public string LineBText { get; set; }

        /// <summary>
        /// Max is a public field that starts at 40 and can be changed per instance; LineBValue is
        /// recomputed from it on every read.
        /// </summary>
        public byte Max = 40;
    }
}
