using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WashAndGo.Api.Results.ResultTree
{
    /// <summary>
    /// Keeps the ids of the catalogue nodes the user excluded from cleaning, one id a line in
    /// IgnoredByCleaner.txt in the local application data folder of the application.
    /// </summary>
    internal static class IgnoredApplications
    {
        /// <summary>
        /// Ids per app name, read from the file on first use and then kept for the process. Later
        /// changes to the file by anything else are not seen. Guarded by locking this dictionary.
        /// </summary>
        private static readonly Dictionary<string, HashSet<long>> s_ignored = new Dictionary<string, HashSet<long>>();

        internal static string GetFilePath(string appName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName, "IgnoredByCleaner.txt");
        }

        public static bool IsIgnored(string appName, long id)
        {
            lock (s_ignored)
            {
                return Get(appName).Contains(id);
            }
        }

        public static void SetIgnored(string appName, long id, bool ignored)
        {
            lock (s_ignored)
            {
                var ids = Get(appName);
                // Add and Remove report whether the set changed. An unchanged set skips the file
                // write.
                bool changed = ignored ? ids.Add(id) : ids.Remove(id);
                if (!changed)
                {
                    return;
                }
                string path = GetFilePath(appName);
                // The folder may not exist yet on the first write.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The whole file is rewritten from the set, one id per line.
                File.WriteAllLines(path, ids.Select(item => item.ToString()).ToArray());
            }
        }

        /// <summary>
        /// The caller must hold the lock on s_ignored.
        /// </summary>
        private static HashSet<long> Get(string appName)
        {
            HashSet<long> ids;
            if (s_ignored.TryGetValue(appName, out ids))
            {
                return ids;
            }
            ids = new HashSet<long>();
            string path = GetFilePath(appName);
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    long id;
                    // Lines that are not a number are skipped, not reported.
                    if (long.TryParse(line.Trim(), out id))
                    {
                        ids.Add(id);
                    }
                }
            }
            s_ignored.Add(appName, ids);
            return ids;
        }
    }
}
