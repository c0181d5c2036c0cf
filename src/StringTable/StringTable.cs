using System.Collections.Generic;
using System.IO;

namespace beneficiarytoclient
{
    // Three fragments had their string literals replaced by numbers. This is the one table behind all
    // three readers: strings.tsv (shipped inside the assembly) holds "id<TAB>text" lines, where \t, \n and
    // \\ in a text stand for a tab, a line break and a backslash.
    internal static class StringTable
    {
        private static readonly Dictionary<int, string> maTexts = Load();

        internal static string Get(int tnId)
        {
            return maTexts[tnId];
        }

        private static Dictionary<int, string> Load()
        {
            Dictionary<int, string> laTexts = new Dictionary<int, string>();
            using (StreamReader loReader = new StreamReader(typeof(StringTable).Assembly.GetManifestResourceStream("beneficiarytoclient.strings.tsv")))
            {
                string lcLine;
                while ((lcLine = loReader.ReadLine()) != null)
                {
                    int lnTab = lcLine.IndexOf('\t');
                    if (lnTab > 0)
                    {
                        laTexts[int.Parse(lcLine.Substring(0, lnTab))] = lcLine.Substring(lnTab + 1).Replace("\\\\", "\u0001").Replace("\\t", "\t").Replace("\\n", "\n").Replace("\u0001", "\\");
                    }
                }
            }
            return laTexts;
        }
    }

    // The Collateral fragment reads the table through Conversions.ToString(id); this class, in the
    // fragment's own namespace, takes precedence over Microsoft.VisualBasic's Conversions.
    internal static class Conversions
    {
        internal static string ToString(int tnId)
        {
            return StringTable.Get(tnId);
        }
    }
}
