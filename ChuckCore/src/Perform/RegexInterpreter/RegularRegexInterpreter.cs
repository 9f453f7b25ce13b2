using System.Linq;
using System.Text.RegularExpressions;

namespace ChuckCore.Perform.RegexInterpreter
{
    /// <summary>
    /// Searches plain file text with a regular expression (multi-line, so ^ and $ work per line).
    /// Replacing puts the replacement, with $-substitutions, in place of the replaced group of
    /// each match; group 0 is the whole match.
    /// </summary>
    public class RegularRegexInterpreter : IRegexInterpreter
    {
        private readonly Regex _regex;
        private readonly string _replacement;
        private readonly int _replacedGroup;
        private int _entriesCount;

        public RegularRegexInterpreter(string regex, string replacement, int replacedGroup)
        {
            _regex = new Regex(regex, RegexOptions.Multiline);
            _replacement = replacement ?? "";
            _replacedGroup = replacedGroup;
        }

        public string GetReplacedText(string text)
        {
            return _regex.Replace(text, match =>
            {
                var group = match.Groups[_replacedGroup];
                if (!group.Success)
                    return match.Value;
                var start = group.Index - match.Index;
                return match.Value.Substring(0, start) + match.Result(_replacement) + match.Value.Substring(start + group.Length);
            });
        }

        public bool IsMatch(string content)
        {
            _entriesCount = _regex.Matches(content).Count;
            return _entriesCount > 0;
        }

        /// <summary>
        /// Without content, the number of matches found by the last IsMatch.
        /// </summary>
        public int GetEntriesCount(string content = null)
        {
            return content == null ? _entriesCount : _regex.Matches(content).Count;
        }

        /// <summary>
        /// The length of the text that replacing would remove.
        /// </summary>
        public long GetDataSize(string content)
        {
            return _regex.Matches(content).Cast<Match>().Sum(match => (long) match.Groups[_replacedGroup].Length);
        }
    }
}
