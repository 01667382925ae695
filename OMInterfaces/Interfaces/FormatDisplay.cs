/*
 * Holds format-to-minilab-channel rows: a display row whose spec pairs render as text, and a
 * field-only lookup of a format's channel, output folder and ICC profile settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OMInterfaces.Interfaces
{
    public class FormatDisplay
    {
        public Guid MinilabChannel_id { get; set; }

        public Dictionary<string, string> SpecPair = new Dictionary<string, string>();
        public Guid Format_id { get; set; }
        /// <summary>
        /// Rebuilt on every read by ordering pairs by key and appending each as key=value plus a
        /// space; for example {b:2, a:1} gives "a=1 b=2 ", and an empty dictionary gives an empty
        /// string.
        /// </summary>
        public string SpecValues
        {
            get
            {
                var sb = new StringBuilder();

                foreach (var spec in SpecPair.OrderBy( k=>k.Key ))
                {
                    sb.Append(string.Format("{0}={1} ", spec.Key, spec.Value));
                }

                return sb.ToString();
            }
        }

        public string Channel { get; set; }

        public string Minilab_name { get; set; }

        public string Minilab_type { get; set; }

        public bool InUse { get; set; }


    }

    public class MinilabChannelLookup
    {
        public Guid Format_id;
        public Guid MinilabChannel_id;
        public string Minilab_name;
        public string OutputFolder;
        public string MinilabType;
        public string IccProfile;
        public byte UseIccProfile;
        public bool? AddProfile;
    }
}
