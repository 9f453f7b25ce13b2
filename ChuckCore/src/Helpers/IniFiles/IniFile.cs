using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ChuckCore.Helpers.IniFiles.IniFileParser
{
    /// <summary>
    /// Reads an ini file into its sections and their parameters. Section and key names are looked
    /// up without regard to case; the first of repeated keys wins, as Windows reads them.
    /// </summary>
    public class IniFile
    {
        public IniFile(string path)
        {
            Sections = new IniSectionCollection();
            IniSection section = null;
            foreach (var rawLine in File.ReadAllLines(path, Encoding.Default))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.Contains("]"))
                {
                    var name = line.Substring(1, line.IndexOf(']') - 1).Trim();
                    var existing = Sections.GetExistingKey(name);
                    if (string.IsNullOrEmpty(existing))
                        Sections.Add(name, new IniSection(name));
                    section = Sections[string.IsNullOrEmpty(existing) ? name : existing];
                    continue;
                }
                var eq = line.IndexOf('=');
                if (section == null || eq <= 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;
                var key = line.Substring(0, eq).Trim();
                if (string.IsNullOrEmpty(section.Parameters.GetExistingKey(key)))
                    section.Parameters.Add(key, line.Substring(eq + 1).Trim());
            }
        }

        public IniSectionCollection Sections { get; private set; }

        /// <summary>
        /// The value of the key in the section, or null when either is missing.
        /// </summary>
        public string this[string section, string key]
        {
            get
            {
                IniSection iniSection;
                string value;
                if (!Sections.TryGetValue(section, out iniSection))
                    return null;
                return iniSection.Parameters.TryGetValue(key, out value) ? value : null;
            }
        }
    }

    public class IniSection
    {
        public IniSection(string name)
        {
            Name = name;
            Parameters = new IniParameterCollection();
        }

        public string Name { get; private set; }

        public IniParameterCollection Parameters { get; private set; }
    }

    public class IniSectionCollection : Dictionary<string, IniSection>
    {
        public IniSectionCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// The name as the file spells it, or empty when the file has no such section.
        /// </summary>
        public string GetExistingKey(string name)
        {
            return Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) ?? "";
        }
    }

    public class IniParameterCollection : Dictionary<string, string>
    {
        public IniParameterCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// The key as the file spells it, or empty when the section has no such key.
        /// </summary>
        public string GetExistingKey(string key)
        {
            return Keys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) ?? "";
        }
    }
}
