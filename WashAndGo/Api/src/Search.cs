using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AbLogger;
using ChuckCore.Model;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;
using WashAndGo.Api.Results.ResultTree;

namespace WashAndGo.Api
{
    /// <summary>
    /// Searches the traces described in the pattern description file &lt;appName&gt;.xml with the
    /// engine, on a thread of its own. The traces found are shown in ResultsTree under "SEARCH" and
    /// are the input of CreateBackup and CreateClean.
    /// </summary>
    public class Search : ProgressItemCancelable
    {
        internal const string BACKUP_GROUP = "BACKUP";
        internal const string DELETE_AFTER_BACKUP_GROUP = "DELETE";
        internal const string DELETE_WITHOUT_BACKUP_GROUP = "DELETE_WITHOUT_BACKUP";
        private const int STATUS_INTERVAL = 500;

        private readonly object _syncLock = new object();
        private readonly string _appName;
        private ActionPerformer _performer;
        private Timer _statusTimer;
        private ResultTreeNode _resultsTree;
        private Dictionary<long, ResultTreeNode> _foundNodes = new Dictionary<long, ResultTreeNode>();
        private List<AbstractState> _states = new List<AbstractState>();
        private long _filesScanned;
        private long _traces;
        private long _size;

        public Search(ErrorHandler errorHandler, string appName, object shredderLock, bool isGerman)
        {
            ErrorHandler = errorHandler;
            _appName = appName;
            ShredderLock = shredderLock;
            IsGerman = isGerman;
            Status = StatusTypes.Ready;
            ScanRegistry = true;
            SearchExceptions = new string[0];
            TemporaryBlacklistedIds = new List<long>();
            _resultsTree = new ResultTreeNode(appName, 0, appName, ResultTreeNodeType.Software, null);
        }

        public event EventHandler Started;
        public event EventHandler StatusChanged;
        public event EventHandler Finished;

        internal ErrorHandler ErrorHandler { get; private set; }
        internal object ShredderLock { get; private set; }
        internal bool IsGerman { get; private set; }
        internal string AppName { get { return _appName; } }
        internal ActionPerformer Performer { get { return _performer; } }

        /// <summary>
        /// Texts; files and registry keys whose path holds one of them are not searched.
        /// </summary>
        public string[] SearchExceptions { get; set; }
        public bool ScanRegistry { get; set; }

        /// <summary>
        /// Scans the drives without building the file database.
        /// </summary>
        public bool QuickSearch { get; set; }

        /// <summary>
        /// When set, only these software or application nodes are searched.
        /// </summary>
        public List<IResultTreeNode> OnlySearchTheseApplications { get; set; }

        /// <summary>
        /// Application ids left out of the next backup and clean, but not remembered.
        /// </summary>
        public List<long> TemporaryBlacklistedIds { get; private set; }

        public StatusTypes Status { get; private set; }

        /// <summary>
        /// False while the description file is still being loaded.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public IResultTreeNode ResultsTree { get { return _resultsTree; } }

        public string CurrentlyScannedApplicationName
        {
            get
            {
                var performer = _performer;
                if (performer == null || string.IsNullOrEmpty(performer.ScanStatus.ApplicationName))
                {
                    return "";
                }
                string[] names = performer.ScanStatus.ApplicationName.Split('|');
                return IsGerman && names.Length > 1 ? names[1] : names[0];
            }
        }

        public long NumberOfFilesAndDirsSavedInTheDatabase { get { return Interlocked.Read(ref _filesScanned); } }

        /// <summary>
        /// All traces found, ignored applications included.
        /// </summary>
        public long NumberOfTraces { get { return Interlocked.Read(ref _traces); } }

        /// <summary>
        /// Traces found that the cleaner will remove or change.
        /// </summary>
        public long NumberOfFilesAndDirsAndRegisryKeysToBeDeletedOrChanged { get; private set; }

        /// <summary>
        /// Bytes of the files found that the cleaner will remove.
        /// </summary>
        public long SizeOfAllTracesThatWillBeDeletedPermanently { get { return Interlocked.Read(ref _size); } }

        public void Start()
        {
            Start(ThreadPriority.Normal);
        }

        public void Start(ThreadPriority priority)
        {
            lock (_syncLock)
            {
                if (Status == StatusTypes.Running)
                {
                    return;
                }
                Status = StatusTypes.Running;
            }
            IsInitialized = false;
            _filesScanned = 0;
            _traces = 0;
            _size = 0;
            NumberOfFilesAndDirsAndRegisryKeysToBeDeletedOrChanged = 0;
            SetRunning(true);
            var thread = new Thread(Run) { IsBackground = true, Priority = priority, Name = "Search" };
            thread.Start();
        }

        public override void Cancel()
        {
            if (Status == StatusTypes.Running)
            {
                AbortPerformer();
            }
        }

        /// <summary>
        /// Stops the engine's current scan, backup or clean.
        /// </summary>
        internal void AbortPerformer()
        {
            var performer = _performer;
            if (performer != null)
            {
                performer.Abort();
            }
        }

        private void Run()
        {
            Raise(Started, this);
            _statusTimer = new Timer(o => Raise(StatusChanged, this), null, STATUS_INTERVAL, STATUS_INTERVAL);
            try
            {
                var catalogue = Catalogue.Get(_appName);
                IEnumerable<long> onlySearchThese = null;
                if (OnlySearchTheseApplications != null)
                {
                    onlySearchThese = OnlySearchTheseApplications.OfType<ResultTreeNode>().Select(node => node.Id).ToList();
                }
                // The engine compares the exceptions with lower-cased file paths.
                var exceptions = (SearchExceptions ?? new string[0]).Where(text => !string.IsNullOrEmpty(text))
                    .Select(text => text.ToLowerInvariant()).ToList();
                var performer = new ActionPerformer(ErrorHandler, Catalogue.GetFilePath(_appName), _appName, false, exceptions, onlySearchThese);
                performer.InvokeEventsSynchronus = true;
                performer.DoNotUseSqliteDatabase = QuickSearch;
                performer.NumberFilesScannedChanged += (sender, e) => Interlocked.Exchange(ref _filesScanned, Convert.ToInt64(e.NumberOfFilesScanned));
                performer.FileStateCreated += FileStateCreated;
                performer.FileStateRemoved += FileStateRemoved;
                performer.RegistryKeyStateCreated += state => Interlocked.Increment(ref _traces);
                _performer = performer;
                IsInitialized = true;
                Raise(StatusChanged, this);

                performer.Execute(ShredderLock);

                var groups = performer.Patterns.OfType<CGroup>().ToList();
                if (!ScanRegistry)
                {
                    foreach (var group in groups)
                    {
                        foreach (var state in group.States.GetCopyOfElements().Where(state => state is RegistryKeyState || state is RegistryDataState))
                        {
                            group.States.Remove(state);
                        }
                    }
                }
                _states = groups.SelectMany(group => group.States.GetCopyOfElements()).Where(IsTrace).Distinct().ToList();
                Dictionary<long, ResultTreeNode> foundNodes;
                var tree = catalogue.CreateTree(_states, out foundNodes);
                _foundNodes = foundNodes;
                _resultsTree = tree;
                UpdateCounters();
            }
            catch (Exception ex)
            {
                LogException("Search failed.", ex);
            }
            finally
            {
                _statusTimer.Dispose();
                lock (_syncLock)
                {
                    Status = StatusTypes.Done;
                }
                SetRunning(false);
                Raise(StatusChanged, this);
                Raise(Finished, this);
            }
        }

        private void FileStateCreated(FileState state)
        {
            Interlocked.Increment(ref _traces);
            Interlocked.Add(ref _size, ((IDeletableState)state).Size);
            NumberOfFilesAndDirsAndRegisryKeysToBeDeletedOrChanged = Interlocked.Read(ref _traces);
        }

        private void FileStateRemoved(FileState state)
        {
            Interlocked.Decrement(ref _traces);
            Interlocked.Add(ref _size, -((IDeletableState)state).Size);
        }

        /// <summary>
        /// Counts the traces again from the final results, leaving out the ignored applications.
        /// </summary>
        private void UpdateCounters()
        {
            var ignored = GetIgnoredCategoryIds();
            var cleaned = _states.Where(state => !IsIgnored(state, ignored)).ToList();
            Interlocked.Exchange(ref _traces, _states.Count);
            Interlocked.Exchange(ref _size, cleaned.OfType<FileState>().Sum(state => ((IDeletableState)state).Size) + cleaned.OfType<FileContentState>().Sum(state => state.Size));
            NumberOfFilesAndDirsAndRegisryKeysToBeDeletedOrChanged = cleaned.Count;
        }

        /// <summary>
        /// A trace is what a clean removes or changes: not a file whose content a pattern
        /// rewrites, nor a registry data state, the change to the registry values found.
        /// </summary>
        internal static bool IsTrace(AbstractState state)
        {
            var file = state as FileState;
            return !(state is RegistryDataState) && (file == null || !file.IsFileContentPatternExisting);
        }

        internal static bool IsIgnored(AbstractState state, IDictionary<long, bool> ignoredCategoryIds)
        {
            var category = Catalogue.GetCategory(state);
            return category != null && ignoredCategoryIds.ContainsKey(category.Id);
        }

        /// <summary>
        /// Category ids the backup and the clean leave out: those the user excluded and the
        /// temporarily blacklisted ones, each with all its sub-categories.
        /// </summary>
        internal Dictionary<long, bool> GetIgnoredCategoryIds()
        {
            return Catalogue.Get(_appName).GetIgnoredCategoryIds(TemporaryBlacklistedIds);
        }

        /// <summary>
        /// Returns those of the given application ids for which this search found traces.
        /// </summary>
        public List<long> RemoveIdsNotFound(List<long> ids)
        {
            var foundNodes = _foundNodes;
            return ids.Where(id => foundNodes.ContainsKey(id)).ToList();
        }

        /// <summary>
        /// Nodes of the applications found that are left out because of TemporaryBlacklistedIds.
        /// </summary>
        internal IEnumerable<IResultTreeNode> GetTemporaryBlacklistedNodes()
        {
            var foundNodes = _foundNodes;
            return TemporaryBlacklistedIds.Distinct().Where(id => foundNodes.ContainsKey(id)).Select(id => (IResultTreeNode)foundNodes[id]).ToList();
        }

        public Backup CreateBackup()
        {
            return new Backup(this);
        }

        public Cleaner CreateClean(Shredder.Shredder.DeleteMethods deleteMethod, ProtocolsType protocolsType, bool isGerman)
        {
            return new Cleaner(this, new Backup(this), deleteMethod, protocolsType, isGerman);
        }

        /// <summary>
        /// The whole catalogue of the application: a root named after it, whose first child is
        /// "SEARCH".
        /// </summary>
        public static IResultTreeNode GetAllSoftwares(string appName, ErrorHandler errorHandler)
        {
            Dictionary<long, ResultTreeNode> nodes;
            return Catalogue.Get(appName).CreateTree(null, out nodes);
        }

        public static Dictionary<long, IResultTreeNode> GetAllApplicationsInDictionary(IResultTreeNode root)
        {
            var dictionary = new Dictionary<long, IResultTreeNode>();
            var node = root as ResultTreeNode;
            if (node == null)
            {
                return dictionary;
            }
            foreach (var application in node.GetAllSubnodes().Where(item => item.TreeNodeType == ResultTreeNodeType.Application))
            {
                dictionary[application.Id] = application;
            }
            return dictionary;
        }

        internal void LogException(string message, Exception ex)
        {
            if (ErrorHandler != null)
            {
                ErrorHandler.LogException(message, ex);
            }
        }
    }
}
