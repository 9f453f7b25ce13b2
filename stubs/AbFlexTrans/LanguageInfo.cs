// Stand-in for the outside library AbFlexTrans (language choice and lookup): one language read
// from a plain language file. The file holds "key=value" lines; lines starting with '#' are
// comments, "@name", "@culture" and "@id" describe the language, and "\n" in a value is a line break.
// A value is taken as written after the first '=', leading blanks included.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AbFlexTrans
{
    public class LanguageInfo
    {
        private readonly Dictionary<string, string> m_entries = new Dictionary<string, string>();

        /// <summary>English name of the language with its culture, e.g. "German [de]".</summary>
        public string LanguageName { get; private set; }
        /// <summary>Two-letter culture name, e.g. "de".</summary>
        public string LanguageCultureName { get; private set; }
        /// <summary>Culture as used in file names, e.g. "de" in wgo-de.pdf.</summary>
        public string LanguageCultureString { get { return LanguageCultureName; } }
        /// <summary>Windows language id as text, e.g. "1031".</summary>
        public string LanguageId { get; private set; }

        internal LanguageInfo(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0)
                    continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Replace("\\n", "\n");
                if (key == "@name") name = value;
                else if (key == "@culture") LanguageCultureName = value;
                else if (key == "@id") LanguageId = value;
                else m_entries[key] = value;
            }
            LanguageName = string.Format("{0} [{1}]", name, LanguageCultureName);
        }

        /// <summary>
        /// The text of the key. A key the file lacks gives the key itself: callers format it, take
        /// Substring(1) of it and show it in message boxes, so it must be neither null nor empty.
        /// </summary>
        public string GetEntry(string key)
        {
            string value;
            return m_entries.TryGetValue(key, out value) ? value : key;
        }

        /// <summary>Shown as the item text of the language combo box.</summary>
        public override string ToString()
        {
            return LanguageName;
        }
    }
}
