/********* Thunderbird, Outlook, OE, WinLiveMail Mail Cleanup *********/
using AbLogger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OutlookCleaner;

namespace EmailCleaner
{
    public class EmlCleaner : IDisposable, IEmlCleaner
    {
        private enum EmailClient
        {
            ThunderBird,
            Outlook,
            OE_WinMail,
            Windows_Live_Mail
        }

        private readonly int _clientCode;
        private readonly static object OutlookSyncRoot = new object();
        private readonly static object SyncRoot = new object();
        private readonly static object SyncRootOl = new object();
        private readonly static object SyncRootOutlookExpressWrapper = new object();
        private readonly Dictionary<string, List<String>> _thunderBirdFiles = new Dictionary<string, List<String>>();
        private readonly Dictionary<string, List<String>> _thunderBirdFolders = new Dictionary<string, List<String>>();
        private readonly Dictionary<string, List<String>> _windowsLiveFiles = new Dictionary<string, List<String>>();
        private readonly Dictionary<string, List<String>> _windowsLiveFolders = new Dictionary<string, List<String>>();
        private EmlCleaner _objEmailCleaner;
        private int _sentMailsNumber;
        private long _sentMailsSpaceUsed;
        private int _deletedObjectsNumber;
        private long _deletedObjectsSpaceUsed;
        private int _spamFolderNumber;
        private long _spamFolderSpaceUsed;
        /// <summary>
        /// The code is compared against the EmailClient enum values 0–3. Values outside that range
        /// make CleanMails and CheckStatus do nothing.
        /// </summary>
        public EmlCleaner(int emailClientCode)
        {
            _clientCode = emailClientCode;
            //Initialize Thunderbird Folder Files
            var names = new List<String> { "Sent", "Gesendet" };
            _thunderBirdFiles.Add("Sent", names);
            names = new List<String> { "Trash", "Müll" };
            _thunderBirdFiles.Add("Trash", names);
            names = new List<String> { "Spam", "Junk"};
            _thunderBirdFiles.Add("Spam", names);
            names = new List<String> { "Mail", "ImapMail", "Pop3Mail" };
            _thunderBirdFolders.Add("Mail", names);

            //Initialize Windows Live Folder Files
            names = new List<String> { "Sent Items"};
            _windowsLiveFiles.Add("Sent", names);
            names = new List<String> { "Deleted Items" };
            _windowsLiveFiles.Add("Trash", names);
            names = new List<String> { "Junk E-mail" };
            _windowsLiveFiles.Add("Spam", names);
        }

        private int sentMails_Number
        {
            get { return _sentMailsNumber; }
            set { _sentMailsNumber = value; }
        }

        private long sentMails_spaceUsed
        {
            get { return _sentMailsSpaceUsed; }
            set { _sentMailsSpaceUsed = value; }
        }

        private int deletedObjects_Number
        {
            get { return _deletedObjectsNumber; }
            set { _deletedObjectsNumber = value; }
        }

        private long deletedObjects_spaceUsed
        {
            get { return _deletedObjectsSpaceUsed; }
            set { _deletedObjectsSpaceUsed = value; }
        }

        private int spamFolder_Number
        {
            get { return _spamFolderNumber; }
            set { _spamFolderNumber = value; }
        }

        private long spamFolder_spaceUsed
        {
            get { return _spamFolderSpaceUsed; }
            set { _spamFolderSpaceUsed = value; }
        }

        /// <summary>
        /// Only clears the name tables; no unmanaged resources are held. Any later clean or count
        /// call on this instance throws KeyNotFoundException.
        /// </summary>
        public void Dispose()
        {
            _thunderBirdFiles.Clear();
            _thunderBirdFolders.Clear();
            _windowsLiveFiles.Clear();
            _windowsLiveFolders.Clear();
        }

        public void CleanMails(bool sentMails, bool deletedObjects, bool spamFolder)
        {
            try
            {
                // Outlook has no branch here, so cleaning with its code does nothing. Any
                // exception from a client's cleaner, such as a missing wrapper exe, is swallowed,
                // and the counters may be left partly reset.
                if (_clientCode == (int)EmailClient.ThunderBird)
                    DeleteThunderBirdMails(sentMails, deletedObjects, spamFolder);
                if (_clientCode == (int)EmailClient.OE_WinMail)
                    DeleteOeWinMails(sentMails, deletedObjects, spamFolder);
                if (_clientCode == (int)EmailClient.Windows_Live_Mail)
                    DeleteWLM(sentMails, deletedObjects, spamFolder);
            }
            catch (Exception)
            {
            }
        }

        public void CheckStatus()
        {
            // Thunderbird, OE/WinMail and Windows Live Mail update the counts. For the other codes
            // the getters keep returning the previous values, which start at 0.
            if (_clientCode == (int)EmailClient.ThunderBird)
                SetCountsThunderBird();
            else if (_clientCode == (int)EmailClient.OE_WinMail)
                SetCountsOeWinMail();
            else if (_clientCode == (int)EmailClient.Windows_Live_Mail)
                SetCountsWLM();
        }

        private void DeleteOeWinMails(bool sentMails, bool deletedObjects, bool spamFolder)
        {
            // The spam counters are not reset up front, unlike sent and deleted. They are cleared
            // only when spamFolder is requested.
            sentMails_Number = 0;
            sentMails_spaceUsed = 0;
            deletedObjects_Number = 0;
            deletedObjects_spaceUsed = 0;
            using (var oProc = new Process())
            {
                oProc.StartInfo = new ProcessStartInfo(GetWrapperExePath());
                if (sentMails)
                {
                    // The wrapper takes one letter per folder: "S" for sent, "J" for junk and "D"
                    // for deleted. The same Process object is restarted with a new argument each
                    // time, and each run must exit before the next one starts.
                    oProc.StartInfo.Arguments = "S";
                    // A single static lock serialises every wrapper run across all instances of
                    // the class, including the "I" status runs, so two runs never overlap.
                    lock (SyncRootOutlookExpressWrapper)
                    {
                        oProc.Start();
                        oProc.WaitForExit();
                    }
                    sentMails_Number = 0;
                    sentMails_spaceUsed = 0;
                }
                if (spamFolder)
                {
                    oProc.StartInfo.Arguments = "J";
                    lock (SyncRootOutlookExpressWrapper)
                    {
                        oProc.Start();
                        oProc.WaitForExit();
                    }
                    spamFolder_Number = 0;
                    spamFolder_spaceUsed = 0;
                }
                if (deletedObjects)
                {
                    oProc.StartInfo.Arguments = "D";
                    lock (SyncRootOutlookExpressWrapper)
                    {
                        oProc.Start();
                        oProc.WaitForExit();
                    }
                    deletedObjects_Number = 0;
                    deletedObjects_spaceUsed = 0;
                }
            }
        }

        private void DeleteThunderBirdMails(bool sentMails, bool deletedObjects, bool spamFolder)
        {
            List<String> thFileNames;
            // Counters are zeroed inside the profile loop. If no profile is found, they keep their
            // previous values even though nothing was deleted.
            List<String> availableProfiles = GetThunderBirdProfiles();
            foreach (var profile in availableProfiles)
            {
                if (sentMails)
                {
                    // The file-name list holds alternative (localised) names. Every name that
                    // exists in each subfolder of the profile root is emptied.
                    thFileNames = _thunderBirdFiles["Sent"];
                    DeleteThunderBirdFile(profile, thFileNames);
                    sentMails_Number = 0;
                    sentMails_spaceUsed = 0;
                }
                if (deletedObjects)
                {
                    thFileNames = _thunderBirdFiles["Trash"];
                    DeleteThunderBirdFile(profile, thFileNames);
                    deletedObjects_Number = 0;
                    deletedObjects_spaceUsed = 0;
                }
                if (spamFolder)
                {
                    thFileNames = _thunderBirdFiles["Spam"];
                    DeleteThunderBirdFile(profile, thFileNames);
                    spamFolder_Number = 0;
                    spamFolder_spaceUsed = 0;
                }
            }
        }

        private static string GetStoragePathWLM()
        {
            // Without the registry key or value there is no known store, so null is returned and
            // nothing is counted or deleted.
            string filename = null;
            Microsoft.Win32.RegistryKey mRegistryKey = null;
            try
            {
                mRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows Live Mail");
                if (mRegistryKey != null)
                {
                    filename = mRegistryKey.GetValue("Store Root").ToString();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (mRegistryKey != null)
                    mRegistryKey.Close();
            }
            return filename;
        }

        private void DeleteWLM(bool sentMails, bool deletedObjects, bool spamFolder)
        {
            string filePath = GetStoragePathWLM();
            if (sentMails)
            {
                int count = 0;
                long fileSize = 0;
                GetWinLiveMailCount(filePath, "Sent", out count, out fileSize, true);
                sentMails_Number = 0;
                sentMails_spaceUsed = 0;
            }

            if (deletedObjects)
            {
                int count = 0;
                long fileSize = 0;
                GetWinLiveMailCount(filePath, "Trash", out count, out fileSize, true);
                deletedObjects_Number = 0;
                deletedObjects_spaceUsed = 0;
            }

            if (spamFolder)
            {
                int count = 0;
                long fileSize = 0;
                GetWinLiveMailCount(filePath, "Spam", out count, out fileSize, true);
                spamFolder_Number = 0;
                spamFolder_spaceUsed = 0;
            }
        }

        static void DeleteThunderBirdFile(string profile, List<String> possibleFileNames)
        {
            foreach (var thFileName in possibleFileNames)
            {
                var profiles = new DirectoryInfo(profile);
                if (profiles.Exists)
                {
                    var folders = profiles.GetDirectories();
                    foreach (var folder in folders)
                    {
                        var filePath = Path.Combine(folder.FullName, thFileName);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                            // The mailbox file is recreated empty instead of being left missing,
                            // so the folder keeps its storage file with no messages in it.
                            File.Create(filePath).Dispose();
                        }
                        // The ".msf" index file beside the mailbox is deleted, not recreated.
                        filePath = Path.Combine(folder.FullName, thFileName + ".msf");
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the wrapper is missing or fails to start. The
        /// wrapper's exit code is not checked.
        /// </summary>
        internal static bool CheckOutlookExpressWrapperWorks(ErrorHandler logger)
        {
            try
            {
                using (var oProc = new Process())
                {
                    oProc.StartInfo = new ProcessStartInfo(GetWrapperExePath()) { Arguments = "I" };
                    lock (SyncRootOutlookExpressWrapper)
                    {
                        oProc.Start();
                        oProc.WaitForExit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (logger != null)
                    if (Environment.Is64BitProcess)
                        logger.LogInfo("Error whilte testing CheckOutlookExpressWrapper64.exe: " + ex);
                    else
                        logger.LogInfo("Error whilte testing CheckOutlookExpressWrapper.exe: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Chooses the wrapper build that matches the bitness of the current process. It throws
        /// FileNotFoundException if the exe is not beside the application, and callers either catch
        /// this or let it propagate.
        /// </summary>
        private static string GetWrapperExePath()
        {
            var path = Path.Combine(System.Windows.Forms.Application.StartupPath, Environment.Is64BitProcess ? "OutlookExpressWrapper64.exe" : "OutlookExpressWrapper.exe");
            if (!File.Exists(path))
                throw new FileNotFoundException("File not found", path);
            return path;
        }

        private void SetCountsOeWinMail()
        {
            using (var oProc = new Process())
            {
                oProc.StartInfo.FileName = GetWrapperExePath();
                oProc.StartInfo.Arguments = "I";
                lock (SyncRootOutlookExpressWrapper)
                {
                    oProc.Start();
                    oProc.WaitForExit();
                }
            }
            var sentSize = 0;
            var deletedSize = 0;
            var spamSize = 0;
            var sentCount = 0;
            var deletedCount = 0;
            var spamCount = 0;
            // Reads "output.txt" relative to the current working directory, which the wrapper run
            // with "I" is expected to have just written. The first line holds pipe-separated
            // fields in the order sent size|sent count|deleted size|deleted count|spam size|spam
            // count. At least 7 fields are required, although only 6 are read. For example,
            // "2048|3|512|1|0|0|" sets 3 sent mails using 2048 bytes.
            using (var reader = new StreamReader("output.txt"))
            {
                // ReadLine returns null on an empty file, so Split throws here. Conversions of
                // non-numeric fields also throw, and no catch exists in this method.
                var arr = reader.ReadLine().Split("|".ToCharArray());
                if (arr.Length >= 7)
                {
                    sentSize = Convert.ToInt32(arr[0]);
                    sentCount = Convert.ToInt32(arr[1]);
                    deletedSize = Convert.ToInt32(arr[2]);
                    deletedCount = Convert.ToInt32(arr[3]);
                    // The spam values are written straight to the properties, while sent and
                    // deleted are staged in locals. If the line is too short, the spam values keep
                    // whatever they held before, but sent and deleted become 0.
                    spamFolder_spaceUsed = Convert.ToInt32(arr[4]);
                    spamFolder_Number = Convert.ToInt32(arr[5]);
                }
            }
            sentMails_Number = sentCount;
            deletedObjects_Number = deletedCount;
            deletedObjects_spaceUsed = deletedSize;
            sentMails_spaceUsed = sentSize;
        }

        private void SetCountsThunderBird()
        {
            var profilesCollections = GetThunderBirdProfiles();
            int sCount = 0, dCount = 0, jCount = 0;
            long sSize = 0, dSize = 0, jSize = 0;
            foreach (var path in profilesCollections)
            {
                sCount += GetEmailCount(path, "Sent");
                dCount += GetEmailCount(path, "Trash");
                jCount += GetEmailCount(path, "Spam");
                sSize += GetThunderBirdFolderSize(path, "Sent");
                dSize += GetThunderBirdFolderSize(path, "Trash");
                jSize += GetThunderBirdFolderSize(path, "Spam");
            }
            deletedObjects_Number = dCount;
            deletedObjects_spaceUsed = dSize;
            sentMails_Number = sCount;
            sentMails_spaceUsed = sSize;
            spamFolder_Number = jCount;
            spamFolder_spaceUsed = jSize;
        }

        private void SetCountsWLM()
        {
            int sCount = 0, dCount = 0, jCount = 0;
            long sSize = 0, dSize = 0, jSize = 0;
            string filePath = GetStoragePathWLM();
            GetWinLiveMailCount(filePath, "Sent", out sCount, out sSize, false);
            GetWinLiveMailCount(filePath, "Trash", out dCount, out dSize, false);
            GetWinLiveMailCount(filePath, "Spam", out jCount, out jSize, false);
            deletedObjects_Number = dCount;
            deletedObjects_spaceUsed = dSize;
            sentMails_Number = sCount;
            sentMails_spaceUsed = sSize;
            spamFolder_Number = jCount;
            spamFolder_spaceUsed = jSize;
        }

        List<String> GetThunderBirdProfiles()
        {
            var profilePath = new List<String>();
            var thProfilesFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Thunderbird\Profiles.ini";
            if (File.Exists(thProfilesFile))
            {
                var contents = File.ReadAllLines(thProfilesFile);
                var thFolderNames = _thunderBirdFolders["Mail"];
                for (int count = 0; count < contents.Count(); count++)
                {
                    if (contents[count].StartsWith(@"[Profile"))
                    {
                        // Each "[Profile" section is read positionally: the line two below must be
                        // IsRelative=... and the line three below Path=.... A section with a
                        // different key order or fewer lines reads the wrong value or indexes past
                        // the end of the array.
                        var isRelative = contents[count + 2].Split("=".ToCharArray())[1] == "1";
                        var path = contents[count + 3].Split("=".ToCharArray())[1].Replace('/', '\\');
                        if (isRelative)
                        {
                            // A relative path is taken as relative to the Thunderbird folder under
                            // ApplicationData, with forward slashes already converted to
                            // backslashes.
                            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Thunderbird", path);
                        }

                        foreach (var folderName in thFolderNames)
                        {
                            // Each base folder name yields two search roots, the folder itself and
                            // its "Local Folders" subfolder. With three names that gives six roots
                            // per profile, and roots that do not exist are skipped later by the
                            // Exists checks.
                            profilePath.Add(path + @"\" + folderName + @"\");
                            profilePath.Add(path + @"\" + folderName + @"\Local Folders\");
                        }
                        // Skips the lines already consumed for this section, and the loop's own
                        // increment then moves one line further.
                        count = count + 3;
                    }
                }
            }
            return profilePath;
        }

        private long GetThunderBirdFolderSize(string profilePath, string fileName)
        {
            long size = 0;
            List<string> thFileNamesCollection = _thunderBirdFiles[fileName];
            foreach (string thunderBirdFn in thFileNamesCollection)
            {
                DirectoryInfo profiles = new DirectoryInfo(profilePath);
                if (profiles.Exists)
                {
                    DirectoryInfo[] folders = profiles.GetDirectories();
                    foreach (DirectoryInfo folder in folders)
                    {
                        var filePath = Path.Combine(folder.FullName, thunderBirdFn);
                        FileInfo fileInfo = new FileInfo(filePath);
                        if (fileInfo.Exists)
                        {
                            // Only the mailbox file itself is measured; its ".msf" index is not
                            // included in the size.
                            size += fileInfo.Length;
                        }
                    }
                }
            }

            return size;
        }

        private int GetEmailCount(string profilePath, string fileName)
        {
            var count = 0;
            List<string> thFileNamesCollection = _thunderBirdFiles[fileName];
            foreach (string thunderBirdFn in thFileNamesCollection)
            {
                DirectoryInfo profiles = new DirectoryInfo(profilePath);
                if (profiles.Exists)
                {
                    DirectoryInfo[] folders = profiles.GetDirectories();
                    foreach (DirectoryInfo folder in folders)
                    {
                        var filePath = Path.Combine(folder.FullName, thunderBirdFn);
                        if (File.Exists(filePath))
                        {
                            using (var readF = File.OpenText(filePath))
                            {
                                while (!readF.EndOfStream)
                                {
                                    string currLine = readF.ReadLine();
                                    if (!String.IsNullOrEmpty(currLine))
                                    {
                                        // Each message of the mbox file starts with a "From " line;
                                        // the same text at the start of a body line is stored as
                                        // ">From ", so every message counts once, whatever headers
                                        // it carries.
                                        if (currLine.StartsWith("From "))
                                            count = count + 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return count;
        }

        private void GetWinLiveMailCount(string profilePath, string fileName, out int count, out long folderSize, bool isDelete)
        {
            count = 0;
            folderSize = 0;
            if (profilePath == null)
                return;
            List<string> wlmFileNamesCollection = _windowsLiveFiles[fileName];
            DirectoryInfo profiles = new DirectoryInfo(profilePath);
            if (profiles.Exists)
            {
                DirectoryInfo[] accountsFolder = profiles.GetDirectories();
                foreach (DirectoryInfo diracc in accountsFolder)
                {
                    // The "*.oeaccount" file list is collected but not used in this method.
                    var files = Directory.GetFiles(diracc.FullName, "*.oeaccount");
                    DirectoryInfo[] folders = diracc.GetDirectories();
                    foreach (DirectoryInfo folder in folders)
                    {
                        foreach (string fn in wlmFileNamesCollection)
                        {
                            // Folder names must match exactly and are case-sensitive, unlike the
                            // Windows file system.
                            if (folder.Name == fn)
                            {
                                // In delete mode, count and folderSize stay 0; the out values only
                                // mean something when isDelete is false.
                                if (isDelete)
                                {
                                    // Deletes every file directly inside the matched folder.
                                    // Subfolders are left alone.
                                    foreach (FileInfo file in folder.GetFiles())
                                    {
                                        if (File.Exists(file.FullName))
                                        {
                                            File.Delete(file.FullName);
                                        }
                                    }
                                }
                                else
                                {
                                    count = count + folder.GetFiles().Length;
                                    foreach (FileInfo file in folder.GetFiles())
                                    {
                                        FileInfo fileInfo = new FileInfo(file.FullName);
                                        folderSize += fileInfo.Length;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public long GetSpamFolderSpaceUsed()
        {
            return spamFolder_spaceUsed;
        }

        public long GetSentMailsSpaceUsed()
        {
            return sentMails_spaceUsed;
        }

        public long GetDeletedObjectsSpaceUsed()
        {
            return deletedObjects_spaceUsed;
        }

        public int GetSpamFolderNumber()
        {
            return spamFolder_Number;
        }

        public int GetSentMailsNumber()
        {
            return sentMails_Number;
        }

        public int GetDeletedObjectsNumber()
        {
            return deletedObjects_Number;
        }
    }
}
