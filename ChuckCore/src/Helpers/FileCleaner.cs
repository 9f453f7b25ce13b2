using System;
using System.Collections.Generic;
using System.Linq;
using ChuckCore.Perform;
using Microsoft.Win32;

namespace ChuckCore.Helpers
{
    public static class FileCleaner
    {
        /// <summary>
        /// Queues each path for deletion at the next reboot through the Session Manager
        /// PendingFileRenameOperations value. Needs write access to HKLM; it returns quietly if the
        /// key cannot be opened.
        /// </summary>
        public static void CleanFiles(List<string> files)
        {
            // Get subkey
            var key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager", true);

            if (key == null)
            {
                return;
            }

            CreatePendingFileValue(key);

            var pendingFileRenameOperations = key.GetValue("PendingFileRenameOperations");
            if (pendingFileRenameOperations == null)
            {
                return;
            }

            var pendingEntries = (string[])pendingFileRenameOperations;

            var pendingFileRenameOperationsList = pendingEntries.ToList();

            // Entries use the NT path prefix; paths already queued with the exact same spelling
            // are skipped. Example: C:\a.tmp becomes \??\C:\a.tmp.
            List<string> pendingList = files.Select(file => @"\??\" + file).ToList().Where(item => !pendingEntries.Contains(item)).ToList();
            if (pendingList.Count == 0)
            {
                return;
            }

            // Add to the end of the list.
            if (pendingEntries.Length > 0 && pendingEntries[pendingEntries.Length - 1].Length > 0)
            {
                pendingFileRenameOperationsList.Add("");
            }

            for (int i = 0; i < pendingList.Count; i++)
            {
                pendingFileRenameOperationsList.Add(pendingList[i]);
                // An empty target means delete rather than rename.
                pendingFileRenameOperationsList.Add("");
            }

            // Write value to key
            try
            {
                key.SetValue("PendingFileRenameOperations", pendingFileRenameOperationsList.ToArray(), RegistryValueKind.MultiString);
            }
            catch (Exception ex)
            {
                // A write failure is only logged, so callers are not told the files were not
                // queued.
                ActionPerformer.Log.LogException("Error writing to registry: PendingFileRenameOperations: ", ex);
            }
        }

        private static void CreatePendingFileValue(RegistryKey key)
        {
            //---If is null then create it first
            object value = key.GetValue("PendingFileRenameOperations");
            if (value == null)
            {
                var pendingFileRenameOperationsList = new string[0];
                // An empty multi-string is written so the later read returns an array instead of
                // null.
                key.SetValue("PendingFileRenameOperations", pendingFileRenameOperationsList, RegistryValueKind.MultiString);
            }
        }
    }
}
