using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;
using Ionic.Zip;
using Microsoft.Win32;

namespace WashAndGo.Api
{
    /// <summary>
    /// Saves the files a search found into a zip archive (&lt;DefaultBackupFolder&gt;/Backup_&lt;time&gt;.bk)
    /// through the engine's backup group, so they can be restored after the clean. The registry
    /// values the clean will change are kept in the archive's entry REGISTRY_ENTRY.
    /// </summary>
    public class Backup : ProgressItemCancelable
    {
        internal const string REGISTRY_ENTRY = "Registry.xml";
        private static string s_defaultBackupFolder;
        private readonly Search _search;
        private long _bytesCount;
        private long _currentBytesOffset;

        internal Backup(Search search)
        {
            _search = search;
            MaxBackupFileSize = long.MaxValue;
            // Millisecond precision in the name keeps two backups started within the same second
            // from sharing a file.
            string name = "Backup_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".bk";
            BackupFile = new Uri(Path.Combine(DefaultBackupFolder, name));
        }

        /// <summary>
        /// Folder new backups and protocols are written to.
        /// </summary>
        public static string DefaultBackupFolder
        {
            get
            {
                // Null or empty falls back to Documents\WashAndGo\Backups, so setting an empty
                // string restores the default.
                if (string.IsNullOrEmpty(s_defaultBackupFolder))
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "WashAndGo", "Backups");
                }
                return s_defaultBackupFolder;
            }
            set { s_defaultBackupFolder = value; }
        }

        public event EventHandler StatusChanged;
        public event EventHandler Finished;

        public string UserDefinedPassword { get; set; }

        /// <summary>
        /// Bytes; larger files are not saved. long.MaxValue means no limit.
        /// </summary>
        public long MaxBackupFileSize { get; set; }

        public Uri BackupFile { get; private set; }

        /// <summary>
        /// True once Start ran, whether or not an archive was written.
        /// </summary>
        internal bool IsStarted { get; private set; }

        /// <summary>
        /// Written on the backup thread and read from others. Interlocked.Read keeps 64-bit reads
        /// whole in a 32-bit process.
        /// </summary>
        public long BytesCount { get { return Interlocked.Read(ref _bytesCount); } }
        public long CurrentBytesOffset { get { return Interlocked.Read(ref _currentBytesOffset); } }

        public void Start()
        {
            IsStarted = true;
            SetRunning(true);
            // A background thread does not keep the process alive when it exits.
            var thread = new Thread(Run) { IsBackground = true, Name = "Backup" };
            thread.Start();
        }

        public override void Cancel()
        {
            // Aborts the search's performer. When Run ends it still raises StatusChanged and
            // Finished from its finally block.
            _search.AbortPerformer();
        }

        private void Run()
        {
            var performer = _search.Performer;
            try
            {
                if (performer != null)
                {
                    // Creates the folder and any missing parents. Does nothing if the folder
                    // already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(BackupFile.LocalPath));
                    performer.BackupDestinationUri = BackupFile;
                    performer.BackupUserDefinedPassword = UserDefinedPassword;
                    performer.MaxBackupFileSize = MaxBackupFileSize;
                    performer.Compressing += Compressing;
                    try
                    {
                        performer.ExecuteGroupWithName(_search.ShredderLock, Search.BACKUP_GROUP, _search.GetIgnoredCategoryIds());
                    }
                    finally
                    {
                        // Unsubscribes even on failure, so a performer reused later does not keep
                        // reporting progress to this backup.
                        performer.Compressing -= Compressing;
                    }
                    // Must run after the group has run, because it appends to the archive the
                    // group wrote.
                    SaveRegistryValues(performer);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown. Listeners still get Finished and have to
                // check the result themselves.
                _search.LogException("Backup failed.", ex);
            }
            finally
            {
                SetRunning(false);
                Raise(StatusChanged, _search);
                Raise(Finished, _search);
            }
        }

        /// <summary>
        /// Adds the registry values that the clean after this backup changes to the archive,
        /// encrypted as the engine encrypts the files.
        /// </summary>
        private void SaveRegistryValues(ActionPerformer performer)
        {
            var ignored = _search.GetIgnoredCategoryIds();
            // Takes only values from the group that will change registry values, skipping ignored
            // categories. Distinct drops repeated states.
            var values = performer.Patterns.OfType<CGroup>()
                .Where(group => group.Name == Search.DELETE_AFTER_BACKUP_GROUP && group.GroupAction == ChuckCore.Model.Enums.Action.CHANGE_REGISTRY_VALUES)
                .SelectMany(group => group.States.GetListOfType<RegistryKeyState>())
                .Where(state => state.IsRegistryValue && !Search.IsIgnored(state, ignored)).Distinct()
                .Select(state => new RegistryValue
                {
                    Key = state.Key.Name,
                    Name = state.ValueName,
                    Kind = state.Key.GetValueKind(state.ValueName),
                    Data = state.Key.GetValue(state.ValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames),
                }).ToList();
            // Nothing is added when there are no values, or when the group wrote no archive.
            if (values.Count == 0 || !File.Exists(BackupFile.LocalPath))
            {
                return;
            }
            using (var content = new MemoryStream())
            using (var zip = ZipFile.Read(BackupFile.LocalPath))
            {
                new XmlSerializer(typeof(List<RegistryValue>)).Serialize(content, values);
                // Must match the password Restore reads with. With no user password,
                // Restore.DEFAULT_PASSWORD is used.
                zip.Password = string.IsNullOrEmpty(UserDefinedPassword) ? Restore.DEFAULT_PASSWORD : UserDefinedPassword;
                zip.AddEntry(REGISTRY_ENTRY, content.ToArray());
                zip.Save();
            }
        }

        /// <summary>
        /// A registry value as the backup keeps it.
        /// </summary>
        [XmlInclude(typeof(string[]))]
        public class RegistryValue
        {
            public string Key { get; set; }
            public string Name { get; set; }
            public RegistryValueKind Kind { get; set; }
            public object Data { get; set; }
        }

        private void Compressing(object sender, SevenZip.ProgressEventArgs e)
        {
            Interlocked.Exchange(ref _bytesCount, (long)e.BytesCount);
            Interlocked.Exchange(ref _currentBytesOffset, (long)e.BytesProcessed);
            Raise(StatusChanged, _search);
        }

        public Cleaner CreateClean(Shredder.Shredder.DeleteMethods deleteMethod, ProtocolsType protocolsType, bool isGerman)
        {
            return new Cleaner(_search, this, deleteMethod, protocolsType, isGerman);
        }
    }
}
