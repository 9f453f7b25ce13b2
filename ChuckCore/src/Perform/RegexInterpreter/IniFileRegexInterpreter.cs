using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ChuckCore.Perform.RegexInterpreter
{
    /// <summary>
    /// Searches the entries of an ini file's text. The regex is matched, ignoring case, against
    /// each entry written as "[section]key". A matching entry counts when its value differs from
    /// the replacement; replacing sets the value to the replacement, or removes the line when the
    /// replacement is null. All other lines stay as they are.
    /// </summary>
    public class IniFileRegexInterpreter : IRegexInterpreter
    {
        private readonly Regex _regex;
        private readonly string _replacement;
        private int _entriesCount;

        public IniFileRegexInterpreter(string regex, string replacement)
        {
            _regex = new Regex(regex, RegexOptions.IgnoreCase);
            _replacement = replacement;
        }

        public string GetReplacedText(string text)
        {
            return Process(text, new List<string>());
        }

        public bool IsMatch(string content)
        {
            _entriesCount = GetEntriesCount(content);
            return _entriesCount > 0;
        }

        public int GetEntriesCount(string content = null)
        {
            if (content == null)
                return _entriesCount;
            var values = new List<string>();
            Process(content, values);
            return values.Count;
        }

        public long GetDataSize(string content)
        {
            var values = new List<string>();
            Process(content, values);
            return values.Sum(value => (long) value.Length);
        }

        /// <summary>
        /// Returns the text with the matching entries replaced and collects their old values.
        /// </summary>
        private string Process(string text, List<string> matchedValues)
        {
            var result = new StringBuilder();
            var section = "";
            foreach (var part in Regex.Split(text, "(?<=\n)"))
            {
                var line = part.TrimEnd('\r', '\n');
                var lineEnd = part.Substring(line.Length);
                var trimmed = line.Trim();
                var eq = line.IndexOf('=');
                if (trimmed.StartsWith("[") && trimmed.Contains("]"))
                {
                    section = trimmed.Substring(1, trimmed.IndexOf(']') - 1).Trim();
                }
                else if (eq > 0 && !trimmed.StartsWith(";") && !trimmed.StartsWith("#"))
                {
                    var value = line.Substring(eq + 1).Trim();
                    if (_regex.IsMatch("[" + section + "]" + line.Substring(0, eq).Trim()) && value != _replacement)
                    {
                        matchedValues.Add(value);
                        if (_replacement == null)
                            continue;
                        line = line.Substring(0, eq + 1) + _replacement;
                    }
                }
                result.Append(line).Append(lineEnd);
            }
            return result.ToString();
        }
    }
}
