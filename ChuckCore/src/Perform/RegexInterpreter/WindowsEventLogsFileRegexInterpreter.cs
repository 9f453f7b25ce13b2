using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ChuckCore.Perform.RegexInterpreter
{
    /// <summary>
    /// Cleans the Windows event logs: the entries of every log this process may read are the
    /// entries, the logs' files the size, and replacing clears the logs. Outside Windows there
    /// are no event logs, so nothing matches.
    /// </summary>
    public class WindowsEventLogsFileRegexInterpreter : IRegexInterpreter
    {
        private int _entriesCount;

        public string GetReplacedText(string text)
        {
            Exception failure = null;
            foreach (var log in GetLogs())
            {
                try
                {
                    log.Clear();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            }
            if (failure != null)
                throw failure;
            return text;
        }

        public bool IsMatch(string content)
        {
            _entriesCount = GetLogs().Sum(log =>
            {
                try
                {
                    return log.Entries.Count;
                }
                catch (Exception)
                {
                    // A log this process may not read (e.g. Security without admin rights).
                    return 0;
                }
            });
            return _entriesCount > 0;
        }

        public int GetEntriesCount(string content = null)
        {
            return _entriesCount;
        }

        public long GetDataSize(string content)
        {
            var logsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "winevt", "Logs");
            return GetLogs().Select(log => new FileInfo(Path.Combine(logsFolder, log.Log + ".evtx")))
                .Where(file => file.Exists).Sum(file => file.Length);
        }

        private static EventLog[] GetLogs()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? EventLog.GetEventLogs() : new EventLog[0];
        }
    }
}
