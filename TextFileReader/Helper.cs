/*
 * Parses simple bracketed-section key=value text files into FileSetting lists and offers string
 * helpers for paths, backprint text, file names and millimetre-to-inch sizes. GetLines reads the
 * file, GetSettings or GetSubSettings group its lines, and GetSetting then looks values up by key
 * regardless of case.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace TextFileReader
{
    public static class Helper
    {
        /// <summary>
        /// Returns the first value whose key matches ignoring case, or null if none; a positive
        /// maxLength truncates, so maxLength 3 turns ABCDE into ABC.
        /// </summary>
        public static string GetSetting(FileSetting imSetting, string key, int maxLength = 0)
        {
            var ret = imSetting.Settings.Where(p => p.Key.ToUpper() == key.ToUpper()).Select(p => p.Value)
                .FirstOrDefault();
            if (ret != null && maxLength > 0 && ret.Length > maxLength)
            {
                ret = ret.Substring(0, maxLength);
            }

            return ret;
        }

        /// <summary>
        /// A line whose trimmed text starts with "[" opens a named section, with every bracket
        /// removed but surrounding spaces kept. Lines that split into exactly two parts on "="
        /// become trimmed key/value pairs, and any other line is ignored. A setting before any
        /// header, or a key already in the current section (case-sensitive), opens an anonymous
        /// section headed "1", "2" and so on, which takes the following settings. For example
        /// "[Img]", "A=1", "A=2", "B=3" yields Img{A=1} and 1{A=2, B=3}.
        /// </summary>
        public static List<FileSetting> GetSettings(string fileName)
        {
            var lines = GetLines(fileName);

            FileSetting? section = null;
            var sections = new List<FileSetting>();
            var count = 0;
            foreach (var line in lines)
            {
                if (line.Trim().StartsWith("["))
                {
                    var header = line.Replace("[", "");
                    header = header.Replace("]", "");
                    section = new FileSetting() { Header = header };
                    sections.Add(section);
                }
                else
                {
                    var setting = line.Split('=');
                    if (setting.Length == 2)
                    {
                        if (section != null)
                        {
                            if (section.Settings.ContainsKey(setting[0].Trim()))
                            {
                                section = AddSetting(setting, ref count);
                                sections.Add(section);
                            }
                            else
                            {
                                section.Settings.Add(setting[0].Trim(), setting[1].Trim());
                            }

                        }
                        else
                        {
                            section = AddSetting(setting, ref count);
                            sections.Add(section);
                        }
                    }
                }
            }

            return sections;

        }

        private static FileSetting AddSetting(string[] setting, ref int count)
        {
            var ret = new FileSetting();
            count++;
            ret.Header = count.ToString();
            ret.Settings.Add(setting[0].Trim(), setting[1].Trim());
            return ret;
        }
        
        /// <summary>
        /// Ignores sections and puts every key=value line into one headerless FileSetting; a
        /// repeated key makes Dictionary.Add throw.
        /// </summary>
        public static List<FileSetting> GetSubSettings(string fileName)
        {
            var lines = GetLines(fileName);
            var imageHeader = new FileSetting() ;
            var ret = new List<FileSetting>();

            foreach (var line in lines)
            {
                var setting = line.Split('=');
                if (setting.Length == 2)
                {
                    imageHeader.Settings.Add(setting[0].Trim(), setting[1].Trim());
                }
            }

            ret.Add(imageHeader);
            return ret;

        }

        /// <summary>
        /// Throws when the file is missing; reads every line with the default encoding and returns
        /// them as a span over a new array.
        /// </summary>
        public static ReadOnlySpan<string> GetLines(string commandFilename)
        {
            if (!File.Exists(commandFilename))
            {
                throw new Exception("Missing data file");
            }

            var lines = new List<string>();
            using (var sr = new StreamReader(commandFilename, Encoding.Default))
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (line == null)
                    {
                        continue;
                    }

                    lines.Add(line);
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Unlike GetSettings, this does no trimming, so leading spaces make a line a non-header.
        /// </summary>
        public static bool IsHeader(string line)
        {
            if (line.StartsWith("[") && line.Contains("]"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Strips quotes, replaces every ".." with orderFolder when the path starts with one, and
        /// turns slashes into backslashes: quoted ../img/a.jpg with orderFolder C:\O gives
        /// C:\O\img\a.jpg.
        /// </summary>
        public static string GetPath(string inPath, string orderFolder)
        {
            if (inPath.Contains("\""))
            {
                inPath = inPath.Replace("\"", "");
            }
            if (inPath.StartsWith(".."))
            {
                inPath = inPath.Replace("..", orderFolder);
            }
            if (inPath.Contains("/"))
            {
                inPath = inPath.Replace("/", "\\");
            }
            return inPath;
        }

        /// <summary>
        /// Returns the text between the first and last double quote, so 1,"Hi" gives Hi; blank or
        /// "0" gives null, and a line with fewer than two quotes makes Substring throw.
        /// </summary>
        public static string? GetBackPrint(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return null;
            }

            if (line == "0")
            {
                return null;
            }

            var start = line.IndexOf("\"") + 1;
            var end = line.LastIndexOf("\"");
            return line.Substring(start, end - start);
        }

        /// <summary>
        /// Drops non-ASCII characters and colons, then keeps at most 35 characters.
        /// </summary>
        public static string ParseShortenFilename(string filename)
        {
            filename = Regex.Replace(filename, @"[^\u0000-\u007F]", string.Empty);
            filename = filename.Replace(":", "");
            if (filename.Length > 35)
            {
                filename = filename.Substring(0, 35);
            }

            return filename;
        }

        /// <summary>
        /// Joins both lines with no separator, so a field may span them, and requires at least one
        /// comma. Fields map by position: 0 School, 1 SecondName, 2 FirstName, 4 Room; field 3 is
        /// not read. For example "S, L, F, X, R" gives Room R.
        /// </summary>
        public static Backprint? ParseZenletecBackprint(string line1, string line2)
        {
            var line = line1 + line2;
            if (!line.Contains(','))
            {
                return null;
            }

            var values = line.Split(',');
            var ret = new Backprint();
            if (values.Length < 1)
            {
                return ret;
            }

            ret.School = values[0].Trim();

            if (values.Length < 2)
            {
                return ret;
            }

            ret.SecondName = values[1].Trim();

            if (values.Length < 3)
            {
                return ret;
            }

            ret.FirstName = values[2].Trim();

            if (values.Length < 5)
            {
                return ret;
            }

            ret.Room = values[4].Trim();

            return ret;
        }

        /// <summary>
        /// Truncates toward zero before the lookup, so 152.9 is treated as 152 and gives 6.
        /// </summary>
        public static double InchFromMm(double mm)
        {
            return InchFromMm((int)mm);
        }

        /// <summary>
        /// Listed print sizes map to nominal inch values, so 89 gives 3.5 rather than about 3.504;
        /// any other value is divided by 25.4 through the factor, so 100 gives about 3.937.
        /// </summary>
        public static double InchFromMm(int mm)
        {
            switch (mm)
            {
                case 82:
                    return 3.25;
                case 89:
                    return 3.5;
                case 95:
                    return 3.75;
                case 102:
                    return 4;
                case 120:
                    return 4.75;
                case 127:
                    return 5;
                case 152:
                    return 6;
                case 165:
                    return 6.5;
                case 178:
                    return 7;
                case 203:
                    return 8;
                case 210:
                    return 8.25;
                case 216:
                    return 8.5;
                case 254:
                    return 10;
                case 279:
                    return 11;
                case 305:
                    return 12;
            }

            return mm * 0.0393700787401575;
        }

        /// <summary>
        /// Result of ParseZenletecBackprint; fields it does not reach stay null.
        /// </summary>
        public class Backprint
        {
            public string School;
            public string FirstName;
            public string SecondName;
            public string Room;
        }
    }
}
