using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AbLogger;

namespace ChuckCore.Perform.RegexInterpreter
{
    /// <summary>
    /// Cleans Windows jump lists. The content is the pattern's regex, matched ignoring case
    /// against the file names in the user's Recent\AutomaticDestinations and
    /// Recent\CustomDestinations folders; the matching files are the entries, and replacing
    /// deletes them. A file that cannot be deleted is logged and skipped.
    /// </summary>
    public class JumpListRegexInterpreter : IRegexInterpreter
    {
        private static readonly string[] JumpListFolders = { "AutomaticDestinations", "CustomDestinations" };
        private readonly ErrorHandler _log;
        private int _entriesCount;

        public JumpListRegexInterpreter(ErrorHandler log)
        {
            _log = log;
        }

        public string GetReplacedText(string text)
        {
            foreach (var file in GetJumpListFiles(text))
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    if (_log != null) _log.LogException("Could not delete jump list " + file.FullName, ex);
                }
            }
            return text;
        }

        public bool IsMatch(string content)
        {
            _entriesCount = GetJumpListFiles(content).Count;
            return _entriesCount > 0;
        }

        public int GetEntriesCount(string content = null)
        {
            return content == null ? _entriesCount : GetJumpListFiles(content).Count;
        }

        public long GetDataSize(string content)
        {
            return GetJumpListFiles(content).Sum(file => file.Length);
        }

        private static List<FileInfo> GetJumpListFiles(string regex)
        {
            var recent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent");
            var files = new List<FileInfo>();
            foreach (var folder in JumpListFolders)
            {
                var directory = new DirectoryInfo(Path.Combine(recent, folder));
                if (directory.Exists)
                    files.AddRange(directory.GetFiles().Where(file => Regex.IsMatch(file.Name, regex, RegexOptions.IgnoreCase)));
            }
            return files;
        }
    }
}
