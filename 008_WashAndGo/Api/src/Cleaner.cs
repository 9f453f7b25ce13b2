using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ChuckCore.Helpers;
using ChuckCore.Model;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;
using WashAndGo.Api.Results.ResultTree;

namespace WashAndGo.Api
{
    /// <summary>
    /// Removes the traces a search found through the engine's delete group: after a backup the
    /// group that takes the backed-up files, otherwise the one that takes all of them.
    /// </summary>
    public class Cleaner : ProgressItemCancelable
    {
        private readonly Search _search;
        private readonly Shredder.Shredder.DeleteMethods _deleteMethod;
        private readonly ProtocolsType _protocolsType;
        private readonly bool _isGerman;
        private CleanProtocol _protocol;
        private long _currentOffset;

        internal Cleaner(Search search, Backup backup, Shredder.Shredder.DeleteMethods deleteMethod, ProtocolsType protocolsType, bool isGerman)
        {
            _search = search;
            Backup = backup;
            _deleteMethod = deleteMethod;
            _protocolsType = protocolsType;
            _isGerman = isGerman;
            NotDeletedFiles = new List<string>();
        }

        public event EventHandler StatusChanged;
        public event EventHandler Finished;

        /// <summary>
        /// The backup made before this clean. Without one it names the archive that was not
        /// written, beside which the protocol is saved.
        /// </summary>
        public Backup Backup { get; private set; }

        public long TracesToBeDeletedCount { get; private set; }
        public long CurrentOffset { get { return Interlocked.Read(ref _currentOffset); } }
        public bool IsCreatingProtocol { get; private set; }

        /// <summary>
        /// Files that still exist after the clean.
        /// </summary>
        public List<string> NotDeletedFiles { get; private set; }

        public void Start()
        {
            SetRunning(true);
            var thread = new Thread(Run) { IsBackground = true, Name = "Cleaner" };
            thread.Start();
        }

        public override void Cancel()
        {
            _search.AbortPerformer();
        }

        private void Run()
        {
            var performer = _search.Performer;
            var cleaned = new List<AbstractState>();
            try
            {
                if (performer != null)
                {
                    string groupName = Backup.IsStarted ? Search.DELETE_AFTER_BACKUP_GROUP : Search.DELETE_WITHOUT_BACKUP_GROUP;
                    var ignored = _search.GetIgnoredCategoryIds();
                    cleaned = performer.Patterns.OfType<CGroup>().Where(group => group.Name == groupName)
                        .SelectMany(group => group.States.GetCopyOfElements())
                        .Where(state => !Search.IsIgnored(state, ignored)).Distinct().ToList();
                    // The engine's delete group removes files and directories only.
                    TracesToBeDeletedCount = cleaned.OfType<IDeletableState>().Count();
                    Raise(StatusChanged, _search);
                    performer.DeletingData += DeletingData;
                    try
                    {
                        performer.ExecuteGroupWithName(_search.ShredderLock, groupName, _deleteMethod, ignored);
                    }
                    finally
                    {
                        performer.DeletingData -= DeletingData;
                    }
                }
            }
            catch (Exception ex)
            {
                _search.LogException("Clean failed.", ex);
            }
            finally
            {
                IsCreatingProtocol = true;
                Raise(StatusChanged, _search);
                try
                {
                    _protocol = CreateProtocol(cleaned);
                }
                catch (Exception ex)
                {
                    _search.LogException("Creating the clean protocol failed.", ex);
                }
                IsCreatingProtocol = false;
                SetRunning(false);
                Raise(StatusChanged, _search);
                Raise(Finished, _search);
            }
        }

        private void DeletingData(object sender, EventArgs e)
        {
            Interlocked.Increment(ref _currentOffset);
            Raise(StatusChanged, _search);
        }

        /// <summary>
        /// Checks which of the traces are gone and lists them, by application, for the protocol.
        /// </summary>
        private CleanProtocol CreateProtocol(List<AbstractState> cleaned)
        {
            var protocol = new CleanProtocol
            {
                Time = DateTime.Now,
                BackupFilePath = Backup.BackupFile.LocalPath,
                HasUserDefinedPassword = !string.IsNullOrEmpty(Backup.UserDefinedPassword),
                ProtocolsType = _protocolsType,
                IsGerman = _isGerman,
            };
            long bytes = 0;
            long traces = 0;
            foreach (var group in cleaned.GroupBy(state => Catalogue.GetCategory(state)))
            {
                string application = group.Key == null ? "" : group.Key.Name.Split('|')[_isGerman && group.Key.Name.Contains("|") ? 1 : 0];
                int headerIndex = protocol.Lines.Count;
                foreach (var state in group)
                {
                    var deletable = state as IDeletableState;
                    if (deletable == null)
                    {
                        continue;
                    }
                    string path = deletable.GetName();
                    bool gone = state is DirectoryState ? !Directory.Exists(path) : !File.Exists(path);
                    if (!gone)
                    {
                        if (state is FileState)
                        {
                            NotDeletedFiles.Add(path);
                        }
                        continue;
                    }
                    traces++;
                    bytes += state is FileState ? deletable.Size : 0;
                    protocol.Lines.Add("    " + path + (state is FileState ? " (" + deletable.Size.ToString("N0") + " Bytes)" : ""));
                }
                if (protocol.Lines.Count > headerIndex)
                {
                    protocol.Lines.Insert(headerIndex, application);
                }
            }
            protocol.TracesCount = traces;
            protocol.FileGarbageMegaBytes = bytes / (1024.0 * 1024.0);
            return protocol;
        }

        /// <summary>
        /// The protocol of this clean; Save writes it beside the backup.
        /// </summary>
        public CleanProtocol CreateCleanProtocol()
        {
            return _protocol ?? CreateProtocol(new List<AbstractState>());
        }

        /// <summary>
        /// Applications found but left out of this clean because they were temporarily
        /// blacklisted.
        /// </summary>
        public IEnumerable<IResultTreeNode> GetTempIgnoredNotes()
        {
            return _search.GetTemporaryBlacklistedNodes();
        }

        /// <summary>
        /// Asks Windows to delete the files that could not be deleted at the next start.
        /// </summary>
        public void DeleteNotDeletedFilesOnRestart()
        {
            FileCleaner.CleanFiles(NotDeletedFiles);
        }
    }
}
