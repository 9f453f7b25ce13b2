using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Runtime.InteropServices;

namespace ChuckCore.Perform.RegexInterpreter
{
    /// <summary>
    /// Cleans the Windows system restore points: each restore point is an entry, and replacing
    /// removes them. Outside Windows there are none.
    /// </summary>
    public class WindowsRestorePointsRegexInterpreter : IRegexInterpreter
    {
        [DllImport("srclient.dll")]
        private static extern int SRRemoveRestorePoint(int index);

        private int _entriesCount;

        public string GetReplacedText(string text)
        {
            foreach (var sequenceNumber in GetSequenceNumbers())
            {
                var result = SRRemoveRestorePoint(sequenceNumber);
                if (result != 0)
                    throw new Win32Exception(result);
            }
            return text;
        }

        public bool IsMatch(string content)
        {
            _entriesCount = GetSequenceNumbers().Count;
            return _entriesCount > 0;
        }

        public int GetEntriesCount(string content = null)
        {
            return _entriesCount;
        }

        /// <summary>
        /// Windows reports no size per restore point, so none is counted.
        /// </summary>
        public long GetDataSize(string content)
        {
            return 0;
        }

        private static List<int> GetSequenceNumbers()
        {
            var numbers = new List<int>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return numbers;
            using (var searcher = new ManagementObjectSearcher(@"root\default", "SELECT SequenceNumber FROM SystemRestore"))
            {
                foreach (ManagementBaseObject restorePoint in searcher.Get())
                    numbers.Add(Convert.ToInt32(restorePoint["SequenceNumber"]));
            }
            return numbers;
        }
    }
}
