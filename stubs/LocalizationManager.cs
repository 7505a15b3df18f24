// Stand-in for I2 Localization: reads I2Languages.csv from the program's folder, the first row
// "Key" and the language codes, then one row a term.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static List<string> codes;
        static Dictionary<string, List<string>> terms;
        static string current;

        static void Load()
        {
            if (terms != null) return;
            terms = new Dictionary<string, List<string>>();
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "I2Languages.csv"), Encoding.UTF8))
            {
                List<string> cells = Split(line);
                if (codes == null) codes = cells.GetRange(1, cells.Count - 1);
                else terms[cells[0]] = cells.GetRange(1, cells.Count - 1);
            }
        }

        // A cell in quotes may hold commas; a doubled quote stands for one.
        static List<string> Split(string line)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') cell.Append(line[++i]);
                else if (c == '"') quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else cell.Append(c);
            }
            cells.Add(cell.ToString());
            return cells;
        }

        public static string CurrentLanguageCode
        {
            get { Load(); return current ?? codes[0]; }
            set { Load(); current = value; }
        }

        public static string GetTranslation(string term)
        {
            Load();
            int language = codes.IndexOf(CurrentLanguageCode);
            return terms.TryGetValue(term, out List<string> texts) && language >= 0 && language < texts.Count ? texts[language] : "";
        }

        public static List<string> GetAllLanguagesCode(bool allowRegions, bool skipDisabled)
        {
            Load();
            return new List<string>(codes);
        }
    }
}
