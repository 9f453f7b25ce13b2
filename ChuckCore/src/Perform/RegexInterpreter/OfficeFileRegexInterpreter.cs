using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;

namespace ChuckCore.Perform.RegexInterpreter
{
    /// <summary>
    /// Cleans the metadata of an Office Open XML file (docx, xlsx, pptx, ...). The regex is
    /// matched, ignoring case, against the element names of the document properties (for example
    /// creator, lastModifiedBy, Company); the non-empty ones are the entries, and replacing empties
    /// them. Files that are no zip package hold no such metadata and never match.
    /// </summary>
    public class OfficeFileRegexInterpreter : IRegexInterpreter
    {
        private static readonly string[] PropertyParts = { "docProps/core.xml", "docProps/app.xml" };
        private readonly FileInfo _file;
        private readonly Regex _regex;
        private int _entriesCount;

        public OfficeFileRegexInterpreter(FileInfo file, string regex)
        {
            _file = file;
            _regex = new Regex(regex, RegexOptions.IgnoreCase);
        }

        public string GetReplacedText(string text)
        {
            if (!ZipFile.IsZipFile(_file.FullName))
                return text;
            using (var zip = ZipFile.Read(_file.FullName))
            {
                var changed = false;
                foreach (var part in PropertyParts)
                {
                    var document = LoadPart(zip, part);
                    if (document == null)
                        continue;
                    var elements = GetMatchingElements(document);
                    if (elements.Count == 0)
                        continue;
                    elements.ForEach(element => element.Value = "");
                    var stream = new MemoryStream();
                    using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    {
                        document.Save(writer);
                    }
                    zip.UpdateEntry(part, stream.ToArray());
                    changed = true;
                }
                if (changed)
                    zip.Save();
            }
            return text;
        }

        public bool IsMatch(string content)
        {
            _entriesCount = GetMatchingValues().Count;
            return _entriesCount > 0;
        }

        public int GetEntriesCount(string content = null)
        {
            return _entriesCount;
        }

        public long GetDataSize(string content)
        {
            return GetMatchingValues().Sum(value => (long) value.Length);
        }

        private List<string> GetMatchingValues()
        {
            var values = new List<string>();
            if (!ZipFile.IsZipFile(_file.FullName))
                return values;
            using (var zip = ZipFile.Read(_file.FullName))
            {
                foreach (var part in PropertyParts)
                {
                    var document = LoadPart(zip, part);
                    if (document != null)
                        values.AddRange(GetMatchingElements(document).Select(element => element.Value));
                }
            }
            return values;
        }

        private static XDocument LoadPart(ZipFile zip, string part)
        {
            var entry = zip[part];
            if (entry == null)
                return null;
            using (var stream = entry.OpenReader())
            {
                return XDocument.Load(stream);
            }
        }

        private List<XElement> GetMatchingElements(XDocument document)
        {
            return document.Root.Elements()
                .Where(element => !element.HasElements && element.Value.Length > 0 && _regex.IsMatch(element.Name.LocalName))
                .ToList();
        }
    }
}
