using System;
using System.IO;
using System.Threading;
using ChuckCore.Perform;

namespace WashAndGo.Api
{
    /// <summary>
    /// Saves the files a search found into a zip archive (&lt;DefaultBackupFolder&gt;/Backup_&lt;time&gt;.bk)
    /// through the engine's backup group, so they can be restored after the clean.
    /// </summary>
    public class Backup : ProgressItemCancelable
    {
        private static string s_defaultBackupFolder;
        private readonly Search _search;
        private long _bytesCount;
        private long _currentBytesOffset;

        internal Backup(Search search)
        {
            _search = search;
            MaxBackupFileSize = long.MaxValue;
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

        public long BytesCount { get { return Interlocked.Read(ref _bytesCount); } }
        public long CurrentBytesOffset { get { return Interlocked.Read(ref _currentBytesOffset); } }

        public void Start()
        {
            IsStarted = true;
            SetRunning(true);
            var thread = new Thread(Run) { IsBackground = true, Name = "Backup" };
            thread.Start();
        }

        public override void Cancel()
        {
            _search.AbortPerformer();
        }

        private void Run()
        {
            var performer = _search.Performer;
            try
            {
                if (performer != null)
                {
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
                        performer.Compressing -= Compressing;
                    }
                }
            }
            catch (Exception ex)
            {
                _search.LogException("Backup failed.", ex);
            }
            finally
            {
                SetRunning(false);
                Raise(StatusChanged, _search);
                Raise(Finished, _search);
            }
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
