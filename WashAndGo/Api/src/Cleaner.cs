using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ChuckCore.Helpers;
using ChuckCore.Model;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;
using Microsoft.Win32;
using WashAndGo.Api.Results.ResultTree;

namespace WashAndGo.Api
{
    /// <summary>
    /// Removes the traces a search found through the engine's groups of one name: after a backup
    /// DELETE, which takes the backed-up files, otherwise DELETE_WITHOUT_BACKUP. Such groups
    /// delete files, change registry values or rewrite file contents.
    /// </summary>
    public class Cleaner : ProgressItemCancelable
    {
        private readonly Search _search;
        private readonly Shredder.Shredder.DeleteMethods _deleteMethod;
        private readonly ProtocolsType _protocolsType;
        private readonly bool _isGerman;
        private CleanProtocol _protocol;
        /// <summary>
        /// Read through Interlocked because it is incremented on the engine's thread.
        /// </summary>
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
            // The job is listed before the thread starts, so CancelAll reaches it at once.
            SetRunning(true);
            var thread = new Thread(Run) { IsBackground = true, Name = "Cleaner" };
            thread.Start();
        }

        public override void Cancel()
        {
            // The clean has no flag of its own and stops only through the search's performer.
            _search.AbortPerformer();
        }

        private void Run()
        {
            var performer = _search.Performer;
            // Both start empty so the finally block can build a protocol even when nothing ran or
            // the setup failed.
            var cleaned = new List<AbstractState>();
            var groups = new List<CGroup>();
            try
            {
                if (performer != null)
                {
                    string groupName = Backup.IsStarted ? Search.DELETE_AFTER_BACKUP_GROUP : Search.DELETE_WITHOUT_BACKUP_GROUP;
                    var ignored = _search.GetIgnoredCategoryIds();
                    groups = performer.Patterns.OfType<CGroup>().Where(group => group.Name == groupName).ToList();
                    // Registry keys themselves are never removed, only registry values.
                    cleaned = groups.SelectMany(group => group.States.GetCopyOfElements())
                        .Where(state => Search.IsTrace(state) && !Search.IsIgnored(state, ignored))
                        .Where(state => !(state is RegistryKeyState) || ((RegistryKeyState)state).IsRegistryValue).Distinct().ToList();
                    TracesToBeDeletedCount = cleaned.Count;
                    Raise(StatusChanged, _search);
                    // Removed again in the finally so a later clean on the same performer does not
                    // count twice.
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
                // Runs after a failure or without a performer too. The protocol then lists what
                // was collected up to that point.
                IsCreatingProtocol = true;
                Raise(StatusChanged, _search);
                try
                {
                    // The engine moves each content state it rewrote to the group's success group.
                    var rewritten = new HashSet<AbstractState>(groups.Where(group => group.MoveToGroupAfterSuccess != null)
                        .SelectMany(group => group.MoveToGroupAfterSuccess.States.GetListOfType<FileContentState>()));
                    _protocol = CreateProtocol(cleaned, rewritten);
                }
                catch (Exception ex)
                {
                    _search.LogException("Creating the clean protocol failed.", ex);
                }
                IsCreatingProtocol = false;
                // The job leaves the running list before Finished is raised.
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
        private CleanProtocol CreateProtocol(List<AbstractState> cleaned, ICollection<AbstractState> rewritten)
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
            // States without a category are grouped under an empty application name.
            foreach (var group in cleaned.GroupBy(state => Catalogue.GetCategory(state)))
            {
                // Names hold "english|german". For "A|B" German gives "B", otherwise "A"; a name
                // without "|" is used as it is.
                string application = group.Key == null ? "" : group.Key.Name.Split('|')[_isGerman && group.Key.Name.Contains("|") ? 1 : 0];
                // The application header is inserted here later, and only if the group removed at
                // least one trace.
                int headerIndex = protocol.Lines.Count;
                foreach (var state in group)
                {
                    var deletable = state as IDeletableState;
                    var registryValue = state as RegistryKeyState;
                    var content = state as FileContentState;
                    string path;
                    bool gone;
                    long size = state is FileState ? deletable.Size : 0;
                    if (registryValue != null)
                    {
                        path = registryValue.Key.Name + "|" + registryValue.ValueName;
                        // Registry.GetValue returns the default, null, when the value or its key
                        // is missing.
                        gone = Registry.GetValue(registryValue.Key.Name, registryValue.ValueName, null) == null;
                    }
                    else if (content != null)
                    {
                        path = content.FileState.GetName();
                        // A content state counts as removed only when the engine moved it to the
                        // success group.
                        gone = rewritten.Contains(content);
                        size = content.Size;
                    }
                    else
                    {
                        path = deletable.GetName();
                        gone = state is DirectoryState ? !Directory.Exists(path) : !File.Exists(path);
                    }
                    if (!gone)
                    {
                        // Only files are kept for deletion at restart. Directories, values and
                        // contents are just left out of the protocol.
                        if (state is FileState)
                        {
                            NotDeletedFiles.Add(path);
                        }
                        continue;
                    }
                    traces++;
                    bytes += size;
                    // Sizes are shown only for files and file contents.
                    protocol.Lines.Add("    " + path + (state is FileState || content != null ? " (" + size.ToString("N0") + " Bytes)" : ""));
                }
                if (protocol.Lines.Count > headerIndex)
                {
                    protocol.Lines.Insert(headerIndex, application);
                }
            }
            protocol.TracesCount = traces;
            // Bytes to MB with 1024 × 1024; 5,242,880 bytes give 5.00 MB.
            protocol.FileGarbageMegaBytes = bytes / (1024.0 * 1024.0);
            return protocol;
        }

        /// <summary>
        /// The protocol of this clean; Save writes it beside the backup.
        /// </summary>
        public CleanProtocol CreateCleanProtocol()
        {
            // Before Run has finished, or when building the protocol failed, this is an empty
            // protocol with zero counts.
            return _protocol ?? CreateProtocol(new List<AbstractState>(), new List<AbstractState>());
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
