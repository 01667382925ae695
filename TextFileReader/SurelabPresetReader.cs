/*
 * Reads a tab-separated preset table into channel lookups. The first line must start with ESL and
 * the second is a header row starting with No. If either check fails, or the file has fewer than
 * three lines, an empty list is returned. Column positions are taken from the header, and each
 * later row with a usable size becomes one lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IfCommonData.Matching;

namespace TextFileReader
{
    public class SurelabPresetReader
    {
        public static List<MatchChannelLookupBase> GetPresetLookups(string fileName)
        {
            var returnResult = new List<MatchChannelLookupBase>();
            var lines = Helper.GetLines(fileName);
            if (lines.Length < 3) return new List<MatchChannelLookupBase>();
            if (!lines[0].StartsWith("ESL")) return new List<MatchChannelLookupBase>();
            if (!lines[1].StartsWith("No")) return new List<MatchChannelLookupBase>();
            var position = GetPosition(lines[1]);
            // Each row needs at least as many tab-separated fields as the highest column index
            // found. Rows named New, or whose size does not parse, are skipped.
            for (var i = 2; i < lines.Length; i++)
            {
                var items = lines[i].Split('\t');
                var name = items[position.Name];
                if (name == "New") continue;
                var size = items[position.Size];
                var sizePair = GetSize(size);
                if (sizePair == null) continue;

                var matchChannelLookup = new MatchChannelLookupBase(items[position.Name])
                {
                    SourceWidth = sizePair.Item1,
                    SourceLength = sizePair.Item2,
                    DestChannel = items[position.No],
                };
                returnResult.Add(matchChannelLookup);
            }
            return returnResult;
        }
        private struct LinePosition
        {
            public int No;
            public int Size;
            public int Name;
        }
        private static LinePosition GetPosition(string line)
        {
            var returnValue = new LinePosition();
            var items = line.Split('\t').Select((item, index) => new { ItemName = item, Position = index }).ToList();
            // A column name missing from the header maps to index 0, the first field.
            returnValue.No = items.Where(p => p.ItemName == "No.").Select(p => p.Position).FirstOrDefault();
            returnValue.Size = items.Where(p => p.ItemName == "Size").Select(p => p.Position).FirstOrDefault();
            returnValue.Name = items.Where(p => p.ItemName == "Name").Select(p => p.Position).FirstOrDefault();
            return returnValue;
        }

        /// <summary>
        /// Splits on x and parses with the current culture. The tuple is (second, first), so
        /// 102x152 gives SourceWidth 152 and SourceLength 102.
        /// </summary>
        private static Tuple<double,double> GetSize(string size)
        {
            var pair = size.Split('x');
            if (pair.Length != 2) return null;
            if (!double.TryParse(pair[0], out var length)) return null;
            return !double.TryParse(pair[1], out var width) ? null : new Tuple<double, double>(width, length);
        }
    }
}
