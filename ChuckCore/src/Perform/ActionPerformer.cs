/*
 * Scans the machine for traces described by loaded patterns and then acts on them group by group:
 * backing files up into a zip, deleting or shredding them, rewriting file contents, or changing
 * registry values. Execute runs ScanSystemForPatterns, keeps the state lists in fields, refills
 * every CGroup's States from the group-to-pattern mapping, publishes a results object and, when
 * auto-execution is on and the scan was not aborted, runs each group through ExecuteGroup. Each
 * action moves processed states into the group's success, failure or no-result follow-up group and
 * republishes results. _runningActions records open steps so deletes and content replacement wait
 * for a running backup. A shared _abort flag, set by Abort, stops loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using ChuckCore.Model.Datatypes;
using ChuckCore.Helpers;
using System.Xml.Serialization;
using ChuckCore.LoadSave;
using ChuckCore.Perform.StateFactories;
using ChuckCore.Patterns;
using ChuckCore.Perform.ActionSteps;
using ChuckCore.Perform.BackupTool;
using ChuckCore.Model.Enums;
using System.Threading.Tasks;
using ChuckCore.Model.Results;
using System.Windows.Forms;
using ChuckCore.ErrorHandling;
using Shredder;
using ChuckCore.Model.Interfaces;
using AbLogger;
using Ionic.Zip;
using AbDriveScan.EventArgs;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Drives the whole scan-and-act cycle and reports every phase through events; a caller
    /// subscribes to the events, then calls Execute or ExecuteAsync, and may later run single
    /// groups with ExecuteGroup or ExecuteGroupWithName.
    /// </summary>
    public class ActionPerformer : IPerformer, IDisposable
    {
        /// <summary>
        /// Used only in ScanForDirectoryPatterns, where rescanDrives becomes !RESCAN_DRIVES, that
        /// is false, once the first directory pattern has been scanned without an exception.
        /// </summary>
        private const bool RESCAN_DRIVES = true;
        /// <summary>
        /// Caps Parallel.ForEach in the file, file content and registry data scans at 8 concurrent
        /// patterns; the disk, directory and registry key scans run one pattern at a time.
        /// </summary>
        private const int MAX_PARALLEL_THREADS = 8;
        /// <summary>
        /// Set and cleared under lock(this), the same lock Abort takes, so Abort can reach a backup
        /// while RunBackup is running.
        /// </summary>
        private IBackup _currentlyRunningBackup;
        /// <summary>
        /// Set only by the first constructor; an instance built with the second constructor never
        /// executes groups automatically from Execute.
        /// </summary>
        private readonly bool _automaticallyExecuteGroups;

        /// <summary>
        /// Holds groups as well as patterns, which is why groups are picked out with
        /// OfType&lt;CGroup&gt;; CreateIgnoredGroupIfNeeded appends the ignored group to this same
        /// list.
        /// </summary>
        private readonly List<CPattern> _patterns;
        private readonly GroupPatternMapping _groupPatternMapping;

        private List<DiskState> _diskStates;
        private List<DirectoryState> _directoryStates;
        private List<FileState> _fileStates;
        private List<RegistryKeyState> _registryStates;
        private List<RegistryDataState> _registryDataStates;
        private List<FileContentState> _fileContentStates;
        /// <summary>
        /// Set by Abort and checked by every scan and action loop; Execute clears it right after
        /// the scan, so an abort stops the current work but does not block later calls.
        /// </summary>
        private bool _abort;
        /// <summary>
        /// Running total of countable entries removed during one DeleteAllStatesInGroup call; it is
        /// reset at the start of each call and reported as the offset in DeletingData.
        /// </summary>
        private long _tracesDeletedOffset;
        /// <summary>
        /// Together with _ignoredGroup, lets CreateIgnoredGroupIfNeeded create the ignored group at
        /// most once per instance.
        /// </summary>
        private bool _ignoredGroupCreated;
        private CGroup _ignoredGroup;
        /// <summary>
        /// Passed to the file and registry key state factories; the first constructor turns a null
        /// argument into an empty list.
        /// </summary>
        private readonly List<string> _searchExceptions;
        /// <summary>
        /// Progress shown by PrintStatus; the search counter is reset at the start of each
        /// ScanSystemForPatterns call and incremented per pattern.
        /// </summary>
        private SystemScanStatus _scanStatus;
        /// <summary>
        /// Whitelist of pattern ids; when it and the ignored ids are both null, the scan phases
        /// take all patterns unfiltered.
        /// </summary>
        private readonly IEnumerable<long> _onlySearchThesePatterns;
        /// <summary>
        /// Open action steps, guarded by locking the list itself; WaitForBackupToBeFinished polls
        /// it for CREATING_BACKUP.
        /// </summary>
        private readonly List<ActionStep> _runningActions = new List<ActionStep>();
        /// <summary>
        /// Serializes DeleteAllStatesInGroup, so two deletes started from different threads run one
        /// after the other.
        /// </summary>
        private readonly object _syncLockDelete = new object();
        /// <summary>
        /// Set for the duration of the drive scan under lock(this) so Abort can stop it.
        /// </summary>
        private IDriveScanner _currentlyScanningDriveScanner;
        /// <summary>
        /// Static, so all instances share one logger and each constructor replaces it for every
        /// instance.
        /// </summary>
        internal static ErrorHandler Log { get; private set; }
        /// <summary>
        /// Returns the live list, so callers see groups added later, such as the ignored group.
        /// </summary>
        public List<CPattern> Patterns { get { return _patterns; } }

        #region Backup

        /// <summary>
        /// Passed unchanged to RunBackup as its size limit.
        /// </summary>
        public long MaxBackupFileSize { get; set; }
        public string BackupUserDefinedPassword { get; set; }
        /// <summary>
        /// Points to each backup once it is created, even when RunBackup then fails.
        /// </summary>
        public IBackup LastBackup { get; private set; }
        /// <summary>
        /// Used as the backup destination only when BackupDestinationUri is null.
        /// </summary>
        public DirectoryInfo BackupDestionationDirectory { get; set; }
        /// <summary>
        /// Write-only from outside; a non-null URI takes precedence over
        /// BackupDestionationDirectory.
        /// </summary>
        public Uri BackupDestinationUri { private get; set; }

        /// <summary>
        /// Builds the backup file list from the group's FileStates plus the FileState behind each
        /// FileContentState not already listed, then runs a zip backup. The CREATING_BACKUP step
        /// stays open after this method returns and is closed by CompressionFinished, which also
        /// sorts the states into follow-up groups.
        /// </summary>
        private void CreateBackupOfFilesInGroup(CGroup cGroup)
        {
            InvokeActionStarted(ActionStep.CREATING_BACKUP);
            // No scan has stored file states yet, so the step is opened and closed at once and
            // nothing is backed up.
            if (_fileStates == null)
            {
                InvokeActionFinished(ActionStep.CREATING_BACKUP);
                return;
            }
            var filesToBeSaved = cGroup.States.GetListOfType<FileState>();
            // Example: a group holding FileState A and a FileContentState on FileState B gives
            // filesToBeSaved [A, B]; a content state on A adds nothing, because A is already
            // listed.
            var contentFiles = cGroup.States.GetListOfType<FileContentState>()
                .Where(contentState => !filesToBeSaved.Contains(contentState.FileState))
                .Select(contentState => contentState.FileState)
                .ToList();
            filesToBeSaved.AddRange(contentFiles);
            IBackup backup;
            try
            {
                // The URI constructor is chosen whenever BackupDestinationUri is set, regardless
                // of BackupDestionationDirectory.
                backup = BackupDestinationUri == null
                    ? new DotNetZipBackup(BackupDestionationDirectory)
                    : new DotNetZipBackup(BackupDestinationUri);
            }
            catch (Exception)
            {
                // A backup that cannot be created, e.g. for a missing destination directory, never
                // raises CompressionFinished. The step is closed here, so a delete or replace group
                // that follows does not wait for it in WaitForBackupToBeFinished.
                InvokeActionFinished(ActionStep.CREATING_BACKUP);
                throw;
            }
            // Published under lock(this) before the run so Abort can call the backup's Abort.
            lock (this)
            {
                _currentlyRunningBackup = backup;
            }
            backup.UserDefinedPassword = BackupUserDefinedPassword;
            LastBackup = backup;
            // These handlers are removed again in CompressionFinished, not in the finally below.
            backup.Compressing += InvokeCompressing;
            backup.FileCompressionStarted += InvokeFileCompressionStarted;
            backup.CompressionFinished += CompressionFinished;
            try
            {
                backup.BackupGroup = cGroup;
                backup.FilesToBeSaved = filesToBeSaved;
                // Blocks until the backup run returns; an exception is reported through
                // ThreadException and the log rather than thrown to the caller.
                backup.RunBackup(MaxBackupFileSize);
            }
            catch (Exception ex)
            {
                InvokeThreadException(new ThreadExceptionEventArgs(ex));
            }
            finally
            {
                // Cleared so a later Abort does not reach a backup that has already returned.
                lock (this)
                {
                    _currentlyRunningBackup = null;
                }
            }
        }

        /// <summary>
        /// Handles CompressionFinished. Once a backup is created, only this handler ends the
        /// CREATING_BACKUP step.
        /// WaitForBackupToBeFinished therefore blocks until the backup reports completion, not
        /// merely until RunBackup returns.
        /// </summary>
        private void CompressionFinished(object sender, EventArgs e)
        {
            // With a sender that is not an IBackup, only the results are republished and the step
            // closed.
            var backup = sender as IBackup;
            if (backup != null)
            {
                // States are moved before the results are rebuilt, so the published results
                // already show the new groups.
                PlaceStatesInNewGroupAfterBackup(backup);
                backup.Compressing -= InvokeCompressing;
                backup.FileCompressionStarted -= InvokeFileCompressionStarted;
                backup.CompressionFinished -= CompressionFinished;
            }
            CreateStatesDatastructure();
            InvokeActionFinished(ActionStep.CREATING_BACKUP);
        }

        /// <summary>
        /// Sorts the states of the backed-up group by outcome. A FileState goes to the success
        /// group when its path is among the saved paths and not failed, to the failure group when
        /// its path failed, and otherwise to the no-result group. Example: a.txt saved, b.txt in
        /// the failed list, c.txt in neither list: a.txt to success, b.txt to failure, c.txt to
        /// no-result. FileContentStates follow the outcome of their owning file's name.
        /// </summary>
        private void PlaceStatesInNewGroupAfterBackup(IBackup backup)
        {
            var failedBackups = backup.GetListOfFailedFiles();
            // Paths handed to the backup minus the failed ones; GetListOfFailedFiles and
            // GetListOfFilesToBeSaved compare by file name, not by state.
            var successfulBackups = backup.GetListOfFilesToBeSaved()
                .Where(filePath => !failedBackups.Contains(filePath))
                .ToList();
            // A content state counts as failed when the name of its owning file is in the failed
            // list.
            var failedFileContentStateBackups = backup.BackupGroup.States.GetListOfType<FileContentState>()
                .Where(contentState => failedBackups.Contains(contentState.FileState.FileName))
                .ToList();
            var successfulFileContentStateBackups = backup.BackupGroup.States.GetListOfType<FileContentState>()
                .Where(contentState => !failedFileContentStateBackups.Contains(contentState))
                .ToList();
            var remainingFileContentStates = backup.BackupGroup.States.GetListOfType<FileContentState>()
                .Where(contentState => !failedFileContentStateBackups.Contains(contentState)
                                       && !successfulFileContentStateBackups.Contains(contentState))
                .ToList();
            CGroup groupAfterSuccess = backup.BackupGroup.MoveToGroupAfterSuccess;
            CGroup groupAfterFailure = backup.BackupGroup.MoveToGroupAfterFailure;
            CGroup groupAfterNoResult = backup.BackupGroup.MoveToGroupAfterNoResult;
            foreach (FileState fileState in backup.FilesToBeSaved)
            {
                string fileName = fileState.FileName;
                // A state without a file name is left in the backup group.
                if (string.IsNullOrEmpty(fileName))
                {
                    continue;
                }
                bool stateMoved = false;
                // FileStates added only because a content state points to them are not in the
                // group's States, so they skip this block and go to the no-result branch.
                if (backup.BackupGroup.States.Contains(fileState))
                {
                    if (successfulBackups.Contains(fileName))
                    {
                        CGroup.MoveStateToNewGroup((AbstractState)fileState, backup.BackupGroup, groupAfterSuccess);
                        stateMoved = true;
                    }
                    else if (failedBackups.Contains(fileName))
                    {
                        CGroup.MoveStateToNewGroup((AbstractState)fileState, backup.BackupGroup, groupAfterFailure);
                        stateMoved = true;
                    }
                }
                if (!stateMoved)
                {
                    CGroup.MoveStateToNewGroup((AbstractState)fileState, backup.BackupGroup, groupAfterNoResult);
                }
            }
            // Content states are moved after the files, one follow-up group per outcome.
            foreach (FileContentState contentState in successfulFileContentStateBackups)
            {
                CGroup.MoveStateToNewGroup(contentState, backup.BackupGroup, groupAfterSuccess);
            }
            foreach (FileContentState contentState in failedFileContentStateBackups)
            {
                CGroup.MoveStateToNewGroup(contentState, backup.BackupGroup, groupAfterFailure);
            }
            foreach (FileContentState contentState in remainingFileContentStates)
            {
                CGroup.MoveStateToNewGroup(contentState, backup.BackupGroup, groupAfterNoResult);
            }
        }

        /// <summary>
        /// Blocks the calling thread, polling every 250 ms with no timeout, until no
        /// CREATING_BACKUP step is open; returns immediately when none is open.
        /// </summary>
        private void WaitForBackupToBeFinished()
        {
            bool backupFinished;
            lock (_runningActions)
            {
                backupFinished = !_runningActions.Contains(ActionStep.CREATING_BACKUP);
            }
            while (!backupFinished)
            {
                Thread.Sleep(250);
                lock (_runningActions)
                {
                    backupFinished = !_runningActions.Contains(ActionStep.CREATING_BACKUP);
                }
            }
        }

        #endregion

        #region RegistryData

        /// <summary>
        /// Applies each RegistryDataState of the group with a ChangeRegistryDataAction that also
        /// gets all RegistryKeyStates of the group. Changed states move to the success group and
        /// throwing ones to the failure group, after the loop so the group is not changed while it
        /// is being read. An abort ends the loop, and states not yet reached stay in the group.
        /// </summary>
        private void ChangeRegistryData(CGroup cGroup)
        {
            InvokeActionStarted(ActionStep.CHANGING_REGISTRY_VALUES);
            CGroup groupAfterSuccess = cGroup.MoveToGroupAfterSuccess;
            CGroup groupAfterFailure = cGroup.MoveToGroupAfterFailure;
            var changedStates = new List<RegistryDataState>();
            var failedStates = new List<RegistryDataState>();
            var registryDataStates = cGroup.States.GetListOfType<RegistryDataState>();
            var registryKeyStates = cGroup.States.GetListOfType<RegistryKeyState>();
            foreach (RegistryDataState registryDataState in registryDataStates)
            {
                if (_abort)
                {
                    break;
                }
                try
                {
                    IActionStep changeAction = new ChangeRegistryDataAction(registryDataState, registryKeyStates);
                    changeAction.DoAction();
                    changedStates.Add(registryDataState);
                }
                catch (Exception ex)
                {
                    // A failure of one value is logged and does not stop the remaining states.
                    Log.LogException(ex);
                    failedStates.Add(registryDataState);
                }
            }
            foreach (RegistryDataState changedState in changedStates)
            {
                CGroup.MoveStateToNewGroup(changedState, cGroup, groupAfterSuccess);
            }
            foreach (RegistryDataState failedState in failedStates)
            {
                CGroup.MoveStateToNewGroup(failedState, cGroup, groupAfterFailure);
            }
            CreateStatesDatastructure();
            InvokeActionFinished(ActionStep.CHANGING_REGISTRY_VALUES);
        }

        #endregion

        /// <summary>
        /// Loads patterns and the group mapping from the description file at filePath. An empty
        /// applicationName throws before anything is loaded, though _automaticallyExecuteGroups and
        /// _searchExceptions are already set.
        /// </summary>
        public ActionPerformer(ErrorHandler errorLogger, string filePath, string applicationName,
            bool autoExecuteGroups = false, List<string> searchExceptions = null,
            IEnumerable<long> onlySearchThesePatterns = null)
        {
            _automaticallyExecuteGroups = autoExecuteGroups;
            _searchExceptions = searchExceptions ?? new List<string>();
            if (string.IsNullOrEmpty(applicationName))
            {
                throw new ArgumentException("Parameter applicationName is null or empty!");
            }
            // Written to a global, so the last constructed instance decides the application name
            // for all.
            GlobalVariables.ApplicationName = applicationName;

            var loader = new DescriptionFileLoader(filePath);
            _patterns = loader.Patterns;
            _groupPatternMapping = loader.GroupPatternMapping;

            _onlySearchThesePatterns = onlySearchThesePatterns;
            Log = errorLogger;
        }

        /// <summary>
        /// The finalizer raises Disposed as well, on the finalizer thread.
        /// </summary>
        ~ActionPerformer()
        {
            Dispose();
        }

        /// <summary>
        /// Takes patterns already loaded; applicationName is not checked here, and automatic group
        /// execution stays off.
        /// </summary>
        public ActionPerformer(ErrorHandler errorLogger, List<CPattern> patterns,
            GroupPatternMapping groupPatternMapping, string applicationName,
            IEnumerable<long> onlySearchThesePatterns = null)
        {
            GlobalVariables.ApplicationName = applicationName;
            _patterns = patterns;
            _groupPatternMapping = groupPatternMapping;
            _onlySearchThesePatterns = onlySearchThesePatterns;
            Log = errorLogger;
        }

        /// <summary>
        /// Wraps Execute for the thread pool so an exception is reported through ThreadException
        /// instead of ending the worker thread.
        /// </summary>
        private void ExecuteAllTasks(object synclock)
        {
            try
            {
                Execute(synclock);
            }
            catch (Exception e)
            {
                var args = new ThreadExceptionEventArgs(e);
                InvokeThreadException(args);
            }
        }
        /// <summary>
        /// Returns immediately; no ignored pattern ids are passed, so Execute scans with the
        /// default filters.
        /// </summary>
        public void ExecuteAsync(object synclock)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                ExecuteAllTasks(synclock);
            });
        }
        /// <summary>
        /// Scans, stores the state lists, fills each group's States and publishes results; only
        /// then, and only with auto-execution on and no abort during the scan, runs the groups in
        /// CGroupComparer order. COMPLETE_PROCESS is closed in the finally whether or not anything
        /// throws.
        /// </summary>
        public void Execute(object synclock, IDictionary<long, bool> ignoredPatternIds = null)
        {
            InvokeActionStarted(ActionStep.COMPLETE_PROCESS);
            try
            {
                var patternsScanResult = ScanSystemForPatterns(ignoredPatternIds);
                // Abort is reset after the scan, so the groups can be run later. A scan aborted
                // during this call still returns partial results, but its groups are not executed
                // automatically.
                bool scanAborted = _abort;
                _abort = false;
                _diskStates = patternsScanResult.DiskStates;
                _directoryStates = patternsScanResult.DirectoryStates;
                _fileStates = patternsScanResult.FileStates;
                _registryStates = patternsScanResult.RegistryStates;
                _registryDataStates = patternsScanResult.RegistryDataStates;
                _fileContentStates = patternsScanResult.FileContentStates;

                // Every group's States are cleared and rebuilt from this scan, so states moved
                // between groups by earlier runs are dropped.
                var groups = _patterns.OfType<CGroup>().ToList();
                for (int i = 0; i < groups.Count; i++)
                {
                    groups[i].States.Clear();
                    var groupPatterns = _groupPatternMapping.GetPatternsForGroup(groups[i]);
                    // A state joins a group when its pattern is mapped to that group; a pattern
                    // mapped to two groups puts the same state into both.
                    var files = _fileStates.Where(fileState => groupPatterns.Contains(fileState.FilePattern)).ToList();
                    foreach (FileState file in files)
                    {
                        groups[i].States.Add(file);
                    }
                    var directories = _directoryStates.Where(dirState => groupPatterns.Contains(dirState.DirectoryPattern)).ToList();
                    foreach (DirectoryState directory in directories)
                    {
                        groups[i].States.Add(directory);
                    }
                    var registryKeys =
                        _registryStates.Where(regState => groupPatterns.Contains(regState.RegistryKeyPattern)).ToList();

                    foreach (RegistryKeyState registryKey in registryKeys)
                    {
                        groups[i].States.Add(registryKey);
                    }

                    var registryData =
                        _registryDataStates.Where(regDState => groupPatterns.Contains(regDState.Pattern)).ToList();

                    foreach (RegistryDataState data in registryData)
                    {
                        groups[i].States.Add(data);
                    }

                    var fileContents =
                        _fileContentStates.Where(contentState => groupPatterns.Contains(contentState.FileContentPattern)).ToList();

                    foreach (FileContentState fileContent in fileContents)
                    {
                        groups[i].States.Add(fileContent);
                    }
                }

                // Results are published before any group runs, so listeners see the full scan
                // first.
                CreateStatesDatastructure();

                {
                    var groupComparer = new CGroupComparer();
                    groups.Sort(groupComparer);
                    if (_automaticallyExecuteGroups && !scanAborted)
                    {
                        foreach (CGroup group in groups)
                        {

                            // Groups run one after another with the default delete method Unknown,
                            // meaning plain Delete without shredding.
                            ExecuteGroup(synclock, group);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Rethrown to the caller after the finally has closed COMPLETE_PROCESS.
                throw ex;
            }
            finally
            {
                InvokeActionFinished(ActionStep.COMPLETE_PROCESS);
            }
        }

        /// <summary>
        /// Sets the flag first so loops stop at their next check, then aborts the drive scanner and
        /// the backup if they are running. Both take lock(this), which
        /// ScanForSingleRegistryDataPattern also holds while a factory scans, so Abort can wait for
        /// that scan to finish.
        /// </summary>
        public void Abort()
        {
            _abort = true;
            lock (this)
            {
                if (_currentlyScanningDriveScanner != null)
                {
                    _currentlyScanningDriveScanner.Abort();
                }
            }
            lock (this)
            {
                if (_currentlyRunningBackup != null)
                {
                    _currentlyRunningBackup.Abort();
                }
            }
        }

        /// <summary>
        /// Wraps all groups and the given states into a WgoResults and raises
        /// WashAndGoResultsCreated with it.
        /// </summary>
        private void CreateStatesDatastructure(List<DiskState> diskStates,
            IEnumerable<DirectoryState> directoryStates, IEnumerable<FileState> fileStates,
            IEnumerable<FileContentState> fileContentStates,
            IEnumerable<RegistryKeyState> registryStates)
        {
            var groups = _patterns.OfType<CGroup>().ToList();

            var results = new WgoResults(groups, diskStates, directoryStates, fileStates,
                                         registryStates, _groupPatternMapping);
            InvokeWashAndGoResultsCreated(results);
        }

        private void CreateStatesDatastructure()
        {
            // Nothing is published while aborted; the flag is cleared only by Execute after its
            // scan.
            if (_abort)
            {
                return;
            }
            CreateStatesDatastructure(_diskStates, _directoryStates,
                _fileStates, _fileContentStates, _registryStates);
        }

        /// <summary>
        /// Only raises Disposed; there is nothing else to release here.
        /// </summary>
        public void Dispose()
        {
            InvokeDisposedEvent();
        }

        #region ChildGroupDelete
        /// <summary>
        /// Removes every file and directory state of the group and sends each to the success or
        /// failure group depending on the delete result. Runs under _syncLockDelete and first waits
        /// for any backup. URI files are deleted first, then local files, then directories, so
        /// files are gone before their directories are tried. Progress is counted by distinct path:
        /// each path key is reported once through DeletingData when its deletion attempt ends.
        /// </summary>
        private void DeleteAllStatesInGroup(object synclock, CGroup cGroup, global::Shredder.Shredder.DeleteMethods deleteMethod)
        {
            lock (_syncLockDelete)
            {
                _tracesDeletedOffset = 0;
                // Waits before opening DELETING_FILES, so files being backed up are not deleted
                // under the running backup.
                WaitForBackupToBeFinished();
                try
                {
                    InvokeActionStarted(ActionStep.DELETING_FILES);
                    CGroup groupAfterSuccess = cGroup.MoveToGroupAfterSuccess;
                    CGroup groupAfterFailure = cGroup.MoveToGroupAfterFailure;
                    var files = cGroup.States.GetListOfType<FileState>();
                    var directories = cGroup.States.GetListOfType<DirectoryState>();
                    var fileContentStates = cGroup.States.GetListOfType<FileContentState>();
                    // Files whose pattern id matches the file pattern of any content state are
                    // left out. Example: a content state on a file of pattern 7 excludes every
                    // FileState of pattern 7, including those without content states.
                    files = files.Where(element => !fileContentStates.Any(e => e.FileState.Pattern.Id == element.Pattern.Id)).ToList();
                    // Keyed by full path, so two states on the same path share one entry and count
                    // as one step of progress.
                    var pathToStateMapping = new Dictionary<string, IList<IDeletableState>>();
                    // fileUris and filesWithoutUri are lazy queries, evaluated again by Count()
                    // and by each foreach below.
                    var fileUris = files.Where(element => element.IsUriState);
                    var filesWithoutUri = files.Where(element => !element.IsUriState);
                    foreach (var file in filesWithoutUri)
                    {
                        // An abort here leaves the mapping partial; the delete loops below then
                        // stop at their own abort checks.
                        if (_abort)
                        {
                            break;
                        }
                        string fileFullPath = file.GetName();
                        if (pathToStateMapping.ContainsKey(fileFullPath))
                        {
                            var deleteStatesForPath = pathToStateMapping[fileFullPath];
                            if (!deleteStatesForPath.Contains(file))
                            {
                                deleteStatesForPath.Add(file);
                            }
                            continue;
                        }
                        var newDeleteStateList = new List<IDeletableState>() { file };
                        pathToStateMapping.Add(fileFullPath, newDeleteStateList);
                    }

                    var sortedDirectories = directories.ToArray();
                    foreach (var directory in sortedDirectories)
                    {
                        if (_abort)
                        {
                            break;
                        }
                        var directoryFullPath = directory.GetName();
                        if (pathToStateMapping.ContainsKey(directoryFullPath))
                        {
                            var deleteStatesForPath = pathToStateMapping[directoryFullPath];
                            if (!deleteStatesForPath.Contains(directory))
                            {
                                deleteStatesForPath.Add(directory);
                            }
                            continue;
                        }
                        var newDeleteStateList = new List<IDeletableState>() { directory };
                        pathToStateMapping.Add(directoryFullPath, newDeleteStateList);
                    }
                    // Example: three local files of which two share a path, two distinct
                    // directories and one URI file give 2 + 2 + 1 = 5.
                    var statesToBeDeletedCount = pathToStateMapping.Keys.Count + fileUris.Count();
                    foreach (IDeletableState file in fileUris)
                    {
                        if (_abort)
                        {
                            break;
                        }
                        try
                        {
                            // URI files always use plain Delete and are never shredded.
                            bool fileIsRemoved = file.Delete();
                            CGroup.MoveStateToNewGroup(file, cGroup,
                                fileIsRemoved ? groupAfterSuccess : groupAfterFailure);
                        }
                        catch (DeletePreventedException ex)
                        {
                            var evargs = new ThreadExceptionEventArgs(ex);
                            InvokeThreadException(evargs);
                        }
                        catch (Exception ex)
                        {
                            Log.LogException(ex);
                        }
                        finally
                        {
                            // Runs in finally so a failed attempt also advances progress; it
                            // raises an event only when the name is a key of the mapping, and URI
                            // files are not added as keys.
                            UpdateStateDeletedEvent(pathToStateMapping,
                                file, statesToBeDeletedCount, file.GetName());
                        }
                    }
                    foreach (IDeletableState file in filesWithoutUri)
                    {
                        if (_abort)
                        {
                            break;
                        }
                        try
                        {
                            bool fileIsRemoved;
                            // Unknown means plain Delete; any other method shreds first and falls
                            // back to Delete when shredding returns false.
                            if (deleteMethod == global::Shredder.Shredder.DeleteMethods.Unknown)
                            {
                                fileIsRemoved = file.Delete();
                            }
                            else
                            {
                                fileIsRemoved = file.DeleteWithShredder(deleteMethod, synclock);
                                if (!fileIsRemoved)
                                {
                                    fileIsRemoved = file.Delete();
                                }
                            }
                            CGroup.MoveStateToNewGroup(file, cGroup,
                                fileIsRemoved ? groupAfterSuccess : groupAfterFailure);
                        }
                        catch (DeletePreventedException ex)
                        {
                            var evargs = new ThreadExceptionEventArgs(ex);
                            InvokeThreadException(evargs);
                        }
                        catch (Exception ex)
                        {
                            Log.LogException(ex);
                        }
                        finally
                        {
                            UpdateStateDeletedEvent(pathToStateMapping,
                                file, statesToBeDeletedCount, file.GetName());
                        }
                    }
                    // Directories are handled last and in the order GetListSortedByPathLength
                    // returns.
                    var sortedByPathLength = DirectoryState.GetListSortedByPathLength(sortedDirectories);
                    foreach (IDeletableState directory in sortedByPathLength)
                    {
                        if (_abort)
                        {
                            break;
                        }
                        try
                        {
                            bool directoryIsRemoved = directory.Delete();
                            CGroup.MoveStateToNewGroup(directory, cGroup,
                                directoryIsRemoved ? groupAfterSuccess : groupAfterFailure);
                        }
                        catch (DeletePreventedException ex)
                        {
                            var evargs = new ThreadExceptionEventArgs(ex);
                            InvokeThreadException(evargs);
                        }
                        catch (Exception ex)
                        {
                            Log.LogException(ex);
                        }
                        finally
                        {
                            UpdateStateDeletedEvent(pathToStateMapping,
                                directory, statesToBeDeletedCount, directory.GetName());
                        }
                    }

                }
                catch (DeletePreventedException ex)
                {
                    // A DeletePreventedException that escapes the per-state handlers goes to the
                    // fatal handler; other exceptions go to ThreadException.
                    Log.HandleFatalException(ex);
                }
                catch (Exception ex)
                {
                    var evargs = new ThreadExceptionEventArgs(ex);
                    InvokeThreadException(evargs);
                }
                finally
                {
                    // The step is closed and results republished even when the delete failed
                    // part-way.
                    InvokeActionFinished(ActionStep.DELETING_FILES);
                    CreateStatesDatastructure();
                }
            }
        }
        /// <summary>
        /// Removes the path key, then raises one DeletingData for every state stored under that
        /// path. Done paths are the total minus remaining keys. Example: total 5, four keys left
        /// after removal, gives 1 * 100 / 5 = 20%. States on the same path get the same percentage,
        /// and a total of 0 reports 100%. _tracesDeletedOffset grows by each countable state's
        /// entry count.
        /// </summary>
        private void UpdateStateDeletedEvent(IDictionary<string, IList<IDeletableState>> pathToStatesMapping,
            IDeletableState deletableState, int statesToBeDeletedCount, string fullName)
        {
            if (pathToStatesMapping.ContainsKey(fullName))
            {
                var deletedStates = pathToStatesMapping[fullName];
                pathToStatesMapping.Remove(fullName);
                foreach (var state in deletedStates)
                {
                    int statesToBeDeleted = statesToBeDeletedCount - pathToStatesMapping.Keys.Count;
                    var countableState = state as ICountableEntriesState;
                    if (countableState != null)
                    {
                        _tracesDeletedOffset += countableState.NumberOfCountableEntries;
                    }
                    int percentage;
                    if (statesToBeDeletedCount > 0)
                    {
                        percentage = statesToBeDeleted == 0 ? 0 : statesToBeDeleted * 100 / statesToBeDeletedCount;
                    }
                    else
                    {
                        percentage = 100;
                    }
                    var evargs = new TracesDeletedEventArgs(state, (byte)percentage, _tracesDeletedOffset);
                    InvokeDeletingData(evargs);
                }
            }
        }
        #endregion

        /// <summary>
        /// Does nothing for a null group. With ignored ids, blacklisted states are first moved to
        /// the ignored group so the action skips them. The action then runs synchronously on the
        /// caller's thread; an abort found after the start log returns without running it. Actions
        /// not listed in the switch do nothing.
        /// </summary>
        public void ExecuteGroup(object synclock, CGroup cGroup,
            global::Shredder.Shredder.DeleteMethods deleteMethod = global::Shredder.Shredder.DeleteMethods.Unknown,
            IDictionary<long, bool> ignoredPatternIds = null)
        {
            if (cGroup == null)
            {
                return;
            }
            if (ignoredPatternIds != null)
            {
                MoveAllIgnoredStatesToIgnoredGroup(cGroup, ignoredPatternIds);
            }

            switch (cGroup.GroupAction)
            {
                case Model.Enums.Action.BACKUP:
                    Log.LogInfo("Starting BACKUP");
                    if (_abort)
                    {
                        return;
                    }
                    // Returns when RunBackup returns, but CREATING_BACKUP can remain open until
                    // CompressionFinished fires.
                    CreateBackupOfFilesInGroup(cGroup);
                    Log.LogInfo("Finished BACKUP");
                    break;
                case Model.Enums.Action.DELETE:
                    Log.LogInfo("Starting DELETE");
                    if (_abort)
                    {
                        return;
                    }
                    DeleteAllStatesInGroup(synclock, cGroup, deleteMethod);
                    Log.LogInfo("Finished DELETE");
                    break;
                case Model.Enums.Action.REPLACE_REGEXES:
                    Log.LogInfo("Starting REPLACE CONTENT");
                    if (_abort)
                    {
                        return;
                    }
                    ReplaceFileContents(cGroup);
                    // Content replacement and registry changes are both followed by a cleared
                    // Explorer cache; backup and delete are not.
                    WindowsExplorerCalls.ClearWindowsExplorerCache(Log);
                    Log.LogInfo("Finished REPLACE CONTENT");
                    break;
                case Model.Enums.Action.CHANGE_REGISTRY_VALUES:
                    Log.LogInfo("Starting CHANGE REGISTRY DATA");
                    if (_abort)
                    {
                        return;
                    }
                    ChangeRegistryData(cGroup);
                    WindowsExplorerCalls.ClearWindowsExplorerCache(Log);
                    Log.LogInfo("Finished CHANGE REGISTRY DATA");
                    break;
                case Model.Enums.Action.DO_NOTHING:
                    break;
            }
        }

        /// <summary>
        /// An empty dictionary returns before the ignored group is created. The ignored group
        /// itself is never filtered. States are read from a copy, so moving them does not disturb
        /// the enumeration.
        /// </summary>
        private void MoveAllIgnoredStatesToIgnoredGroup(CGroup cGroup, IDictionary<long, bool> ignoredPatternIds)
        {
            if (ignoredPatternIds.Count == 0)
            {
                return;
            }
            CreateIgnoredGroupIfNeeded();
            if (cGroup == _ignoredGroup)
            {
                return;
            }
            var blacklistedStates = cGroup.States.GetCopyOfElements().
                Where(stateElement => stateElement.IsBlacklisted(ignoredPatternIds)).
                ToList();
            foreach (var blacklistedState in blacklistedStates)
            {
                CGroup.MoveStateToNewGroup(blacklistedState, cGroup, _ignoredGroup);
            }
        }

        /// <summary>
        /// Creates the ignored group once under lock(this) and appends it to _patterns, so it shows
        /// up in later group listings and results. With no pattern list nothing is created.
        /// </summary>
        private void CreateIgnoredGroupIfNeeded()
        {
            CGroup iGroup;
            lock (this)
            {
                if (_ignoredGroupCreated)
                {
                    return;
                }
                if (_patterns == null)
                {
                    return;
                }
                iGroup = new CGroup("[IGNORED_GROUP]", null);
                _patterns.Add(iGroup);
                _ignoredGroup = iGroup;
                _ignoredGroupCreated = true;
            }
        }

        /// <summary>
        /// Overload without ignored ids.
        /// </summary>
        public void ExecuteGroup(object synclock, CGroup cGroup, global::Shredder.Shredder.DeleteMethods deleteMethod)
        {
            ExecuteGroup(synclock, cGroup, deleteMethod, null);
        }
        /// <summary>
        /// Runs every group whose name equals cGroupName in an ordinal, case-sensitive comparison,
        /// then republishes results. Taking the snapshot is tried up to four times, 300 ms apart,
        /// in case _patterns changes during the enumeration; the fourth failure is rethrown.
        /// </summary>
        public void ExecuteGroupWithName(object synclock, string cGroupName,
            global::Shredder.Shredder.DeleteMethods deleteMethod = global::Shredder.Shredder.DeleteMethods.Unknown,
            IDictionary<long, bool> ignoredPatterns = null)
        {
            CGroup[] groupsOfPatterns = null;
            for (int i = 0; i <= 3; i++)
            {
                try
                {
                    groupsOfPatterns = _patterns.OfType<CGroup>().ToArray();
                    break;
                }
                catch (Exception)
                {
                    if (i == 3)
                    {
                        throw;
                    }
                    Thread.Sleep(300);
                }
            }
            if (groupsOfPatterns == null)
            {
                return;
            }
            // Matching does not stop at the first hit, so groups sharing a name all run, in list
            // order.
            for (int j = 0; j < groupsOfPatterns.Count(); j++)
            {
                CGroup group = groupsOfPatterns[j];
                if (group.Name.Equals(cGroupName))
                {
                    ExecuteGroup(synclock, group, deleteMethod, ignoredPatterns);
                }
            }
            CreateStatesDatastructure();
        }

        /// <summary>
        /// Overload using plain Delete.
        /// </summary>
        public void ExecuteGroupWithName(object synclock, string cGroupName, IDictionary<long, bool> ignoredPatterns)
        {
            ExecuteGroupWithName(synclock, cGroupName, global::Shredder.Shredder.DeleteMethods.Unknown, ignoredPatterns);
        }
        /// <summary>
        /// Queues ExecuteGroup on the thread pool and returns at once; no ignored ids are passed.
        /// </summary>
        public void ExecuteGroupAsync(object synclock, CGroup cGroup, global::Shredder.Shredder.DeleteMethods deleteMethod = global::Shredder.Shredder.DeleteMethods.Unknown)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                ExecuteGroup(synclock, cGroup, deleteMethod, null);
            });
        }

        #region Anonymisation
        /// <summary>
        /// Rewrites file contents through FileContentReplacementAction, then sorts every state of
        /// the group. A state goes to failure by default, to no-result when it is not changeable,
        /// to success when changed and back to failure when its change failed; later checks win. A
        /// DiskDataState whose deletion is prevented is sent to failure instead of a DELETE group.
        /// An exception is logged, and the states stay in the group.
        /// </summary>
        private void ReplaceFileContents(CGroup cGroup)
        {
            InvokeActionStarted(ActionStep.REPLACING_FILE_CONTENTS);
            // The step opens before the wait, unlike deletion, where the wait comes first.
            WaitForBackupToBeFinished();
            if (cGroup.States != null)
            {
                var anonymisator = new FileContentReplacementAction(cGroup);
                anonymisator.ChangingFileContent += ChangingFileContent;
                try
                {
                    anonymisator.DoAction();
                    CGroup groupAfterSuccess = cGroup.MoveToGroupAfterSuccess;
                    CGroup groupAfterFailure = cGroup.MoveToGroupAfterFailure;
                    CGroup groupAfterNoResult = cGroup.MoveToGroupAfterNoResult;
                    var statesInGroup = new List<AbstractState>();
                    // Copied first, because moving states changes cGroup.States.
                    statesInGroup.AddRange(cGroup.States.GetCopyOfElements());
                    {
                        foreach (AbstractState state in statesInGroup)
                        {
                            if (_abort)
                            {
                                break;
                            }
                            CGroup targetGroup = groupAfterFailure;
                            if (anonymisator.NotChangableStates.Contains(state))
                            {
                                targetGroup = groupAfterNoResult;
                            }
                            if (anonymisator.SuccessfullyChangedFiles.Contains(state))
                            {
                                targetGroup = groupAfterSuccess;
                            }
                            if (anonymisator.UnsuccessfullyChangedFiles.Contains(state))
                            {
                                targetGroup = groupAfterFailure;
                            }
                            var diskDataState = state as DiskDataState;
                            // Example: a changed file with DeletePrevented set whose success group
                            // has action DELETE goes to the failure group instead.
                            if (diskDataState != null && diskDataState.DeletePrevented &&
                                targetGroup.GroupAction == Model.Enums.Action.DELETE)
                            {
                                targetGroup = groupAfterFailure;
                            }
                            CGroup.MoveStateToNewGroup(state, cGroup, targetGroup);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(ex);
                }
                finally
                {
                    // Detached in finally so a reused action cannot raise into this instance.
                    anonymisator.ChangingFileContent -= ChangingFileContent;
                }
            }
            CreateStatesDatastructure();
            InvokeActionFinished(ActionStep.REPLACING_FILE_CONTENTS);
        }
        #endregion

        /// <summary>
        /// Inverted when passed on, so the drive scanner uses SQLite unless this is true.
        /// </summary>
        public bool DoNotUseSqliteDatabase
        {
            private get;

            set;
        }

        public SystemScanStatus ScanStatus { get { return _scanStatus; } }
        /// <summary>
        /// Passed to DriveScannerWrapper; write-only from outside.
        /// </summary>
        public bool UseMemoryDatabaseWhenScanningDrives { private get; set; }

        #region ScannerMethods


        /// <summary>
        /// Gathers the patterns of all groups and their child groups once each, then scans in a
        /// fixed order: disks, drives, files, directories, file content, registry keys, registry
        /// data. Later phases use earlier results, and each phase opens and closes its own step.
        /// Disk, file, directory and content phases catch and report their exceptions and go on
        /// with what was found. The registry phases have no catch, so their errors reach the outer
        /// catch, which reports and rethrows. With no pattern list an empty result is returned.
        /// </summary>
        public PatternsScanResult ScanSystemForPatterns(IDictionary<long, bool> ignoredPatternIds = null)
        {
            List<DiskState> diskStates = null;
            List<FileState> fileStates = null;
            List<DirectoryState> directoryStates = null;
            List<RegistryKeyState> registryKeyStates = null;
            List<RegistryDataState> registryDataStates = null;
            List<FileContentState> fileContentStates = null;
            try
            {
                InvokeActionStarted(ActionStep.SCANNING_FOR_SYSTEM_INFOS);
                if (_patterns == null)
                {
                    return new PatternsScanResult();
                }
                var groups = _patterns.OfType<CGroup>().ToList();
                var allGroupedPatterns = new List<CPattern>();
                foreach (CGroup cGroup in groups)
                {
                    var groupPatterns = _groupPatternMapping.GetPatternsForGroup(cGroup);

                    // Contains removes patterns shared by several groups, so each is scanned once.
                    var patterns = groupPatterns.Where(element => !allGroupedPatterns.Contains(element)).ToList();
                    allGroupedPatterns.AddRange(patterns);
                    var childGroups = cGroup.GetAllChildGroups();
                    foreach (CGroup group in childGroups)
                    {
                        var childGroupPatterns = _groupPatternMapping.GetPatternsForGroup(group);
                        patterns = childGroupPatterns.Where(element => !allGroupedPatterns.Contains(element)).ToList();
                        allGroupedPatterns.AddRange(patterns);
                    }
                }
                // Reset so the search counter shows this scan only.
                _scanStatus.NumberOfPerformedSeaches = 0;
                // The using block disposes the scanner after the registry data phase; nothing
                // after it needs the drive data.
                using (var scanner = new DriveScannerWrapper(Log, UseMemoryDatabaseWhenScanningDrives, !DoNotUseSqliteDatabase))
                {
                    scanner.ScanStarted += DiskScanStarted;
                    scanner.ScanFinished += DiskScanFinished;
                    try
                    {
                        lock (this)
                        {
                            _currentlyScanningDriveScanner = scanner;
                        }
                        InvokeActionStarted(ActionStep.SCANNING_FOR_DRIVES);
                        var diskPatterns = allGroupedPatterns.OfType<CDiskPattern>().ToList();
                        // Disk states are found first because ScanDrives needs them.
                        diskStates = ScanForDiskPatterns(diskPatterns);
                        // Subscribed only around ScanDrives, so file-count updates are forwarded
                        // only during the drive scan.
                        scanner.NumberOfFilesScannedChanged += InvokeNumberFilesScannedChanged;
                        scanner.ScanDrives(diskStates);
                        scanner.NumberOfFilesScannedChanged -= InvokeNumberFilesScannedChanged;
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("Error while scanning drives: ", ex);
                        InvokeThreadException(new ThreadExceptionEventArgs(ex));
                    }
                    finally
                    {
                        InvokeActionFinished(ActionStep.SCANNING_FOR_DRIVES);
                        lock (this)
                        {
                            _currentlyScanningDriveScanner = null;
                        }
                    }

                    try
                    {
                        InvokeActionStarted(ActionStep.SCANNING_FOR_FILES);
                        List<CFilePattern> allFilePatterns = allGroupedPatterns.OfType<CFilePattern>().ToList();
                        List<CFilePattern> filePatterns;
                        // Filters apply only when ignored ids or a whitelist is given: a file
                        // pattern must then be whitelisted, not blacklisted and pass
                        // IsNeededKeyOrFileStringExisting.
                        if (ignoredPatternIds != null || _onlySearchThesePatterns != null)
                        {
                            filePatterns = allFilePatterns.Where(element => element.IsWhitelisted(_onlySearchThesePatterns) &&
                                        !element.IsBlacklisted(ignoredPatternIds) && element.IsNeededKeyOrFileStringExisting()).ToList();
                        }
                        else
                        {
                            filePatterns = allFilePatterns;
                        }
                        var fileContentPatterns = allGroupedPatterns.OfType<CFileContentPattern>().ToList();
                        // Content patterns go to the file factories too; the directory states the
                        // file scan finds come back through directoryStates.
                        fileStates = ScanForFilePatterns(filePatterns, diskStates,
                            out directoryStates, scanner, fileContentPatterns);
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("Error while scanning for files: ", ex);
                        InvokeThreadException(new ThreadExceptionEventArgs(ex));
                    }
                    finally
                    {
                        InvokeActionFinished(ActionStep.SCANNING_FOR_FILES);
                    }
                    try
                    {
                        InvokeActionStarted(ActionStep.SCANNING_FOR_DIRECTORIES);
                        var directoryPatterns = allGroupedPatterns.OfType<CDirectoryPattern>().ToList();
                        var filePatterns = allGroupedPatterns.OfType<CFilePattern>().ToList();
                        // Directory patterns named in any file pattern's ParentDirectoryIds are
                        // left out, so this phase scans only directory patterns no file pattern
                        // refers to.
                        var allDirectoryPattern = directoryPatterns.Where(element => !filePatterns.Any(file => file.ParentDirectoryIds.Contains(element.Id)))
                            .ToList();
                        List<CDirectoryPattern> actualDirectoryPatterns;
                        if (ignoredPatternIds != null || _onlySearchThesePatterns != null)
                        {
                            actualDirectoryPatterns = allDirectoryPattern.Where(element => !element.IsBlacklisted(ignoredPatternIds)
                                                    && element.IsWhitelisted(_onlySearchThesePatterns)
                                                    && element.IsNeededKeyOrFileStringExisting()).ToList();
                        }
                        else
                        {
                            actualDirectoryPatterns = allDirectoryPattern;
                        }
                        // False here; only the first directory factory would ever get a true
                        // value.
                        var directories = ScanForDirectoryPatterns(actualDirectoryPatterns, diskStates, false, scanner);
                        // If the file phase failed, directoryStates is null and the directories
                        // found here are not kept.
                        if (directoryStates != null)
                        {
                            var statesNotInList = directories.Where(element => !directoryStates.Contains(element)).ToList();
                            directoryStates.AddRange(statesNotInList);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("Error while scanning for files: ", ex);
                        InvokeThreadException(new ThreadExceptionEventArgs(ex));
                    }
                    finally
                    {
                        InvokeActionFinished(ActionStep.SCANNING_FOR_DIRECTORIES);
                    }
                    // Detached before the content and registry phases, which do not use the drive
                    // scanner.
                    scanner.ScanStarted -= DiskScanStarted;
                    scanner.ScanFinished -= DiskScanFinished;

                    try
                    {

                        InvokeActionStarted(ActionStep.SCANNING_FOR_FILE_CONTENT);
                        var fileContentPatterns = allGroupedPatterns.OfType<CFileContentPattern>().ToList();
                        List<CFileContentPattern> actualFileContentPatterns;

                        // Unlike files and directories, content patterns are not checked with
                        // IsNeededKeyOrFileStringExisting.
                        if (ignoredPatternIds != null || _onlySearchThesePatterns != null)
                        {
                            actualFileContentPatterns = fileContentPatterns.Where(element => !element.IsBlacklisted(ignoredPatternIds)
                                                     && element.IsWhitelisted(_onlySearchThesePatterns)).ToList();
                        }
                        else
                        {
                            actualFileContentPatterns = fileContentPatterns;
                        }
                        fileContentStates = ScanForFileContent(actualFileContentPatterns, fileStates);
                        var filesToRemove = new List<FileState>();
                        if (fileStates != null)
                        {
                            // File states of a pattern that is parent to any content pattern are
                            // dropped unless a content state refers to them. Example: files X and
                            // Y of pattern 5, content found only in X: Y is removed and
                            // FileStateRemoved raised; X stays.
                            var removedFileStates = fileStates.Where(
                                element => fileContentPatterns.Any(fcp => fcp.ParentFilePatternId == element.FilePattern.Id));
                            filesToRemove.AddRange(removedFileStates);
                            var filesWithContentStates = fileContentStates.Select(i => i.FileState);
                            foreach (var fileState in filesWithContentStates)
                            {
                                filesToRemove.Remove(fileState);
                            }
                            foreach (FileState fileStateToRemove in filesToRemove)
                            {
                                fileStates.Remove(fileStateToRemove);
                                InvokeFileStateRemoved(fileStateToRemove);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("Error while scanning for file content", ex);
                        InvokeThreadException(new ThreadExceptionEventArgs(ex));
                    }
                    finally
                    {
                        InvokeActionFinished(ActionStep.SCANNING_FOR_FILE_CONTENT);
                    }
                    try
                    {
                        InvokeActionStarted(ActionStep.SCANNING_FOR_REGISTRY_KEYS);
                        var registryKeyPatterns = allGroupedPatterns.OfType<CRegistryPattern>().ToList();
                        List<CRegistryPattern> actualRegistryKeyPatterns;

                        if (ignoredPatternIds != null || _onlySearchThesePatterns != null)
                        {
                            actualRegistryKeyPatterns = registryKeyPatterns.Where(element => !element.IsBlacklisted(ignoredPatternIds)
                                && element.IsWhitelisted(_onlySearchThesePatterns)).ToList();
                        }
                        else
                        {
                            actualRegistryKeyPatterns = registryKeyPatterns;
                        }

                        // Registry keys are scanned one pattern at a time.
                        registryKeyStates = ScanForRegistryPatterns(actualRegistryKeyPatterns);
                    }
                    finally
                    {
                        InvokeActionFinished(ActionStep.SCANNING_FOR_REGISTRY_KEYS);
                    }
                    try
                    {
                        InvokeActionStarted(ActionStep.SCANNING_FOR_REGISTRY_DATA);
                        var registryDataPatterns = allGroupedPatterns.OfType<CRegistryDataPattern>().ToList();
                        // Every state found so far is handed to the registry data factories, along
                        // with the key states.
                        var statesToScanRegistryData = new List<AbstractState>();
                        if (diskStates != null)
                        {
                            statesToScanRegistryData.AddRange(diskStates);
                        }
                        if (fileStates != null)
                        {
                            statesToScanRegistryData.AddRange(fileStates);
                        }
                        if (directoryStates != null)
                        {
                            statesToScanRegistryData.AddRange(directoryStates);
                        }
                        if (registryKeyStates != null)
                        {
                            statesToScanRegistryData.AddRange(registryKeyStates);
                        }
                        if (fileContentStates != null)
                        {
                            statesToScanRegistryData.AddRange(fileContentStates);

                        }
                        List<CRegistryDataPattern> actualRegistryDataPatterns;
                        // Registry data is filtered by the whitelist only; ignored ids do not
                        // apply to it.
                        if (_onlySearchThesePatterns != null)
                        {
                            actualRegistryDataPatterns = registryDataPatterns.Where(element =>
                                                         element.IsWhitelisted(_onlySearchThesePatterns)).ToList();

                        }
                        else
                        {
                            actualRegistryDataPatterns = registryDataPatterns;
                        }
                        registryDataStates = ScanForRegistryDataPatterns(actualRegistryDataPatterns,
                            registryKeyStates, statesToScanRegistryData);
                    }
                    finally
                    {
                        InvokeActionFinished(ActionStep.SCANNING_FOR_REGISTRY_DATA);
                    }
                    // Drive scan results are discarded before the scanner is disposed.
                    scanner.DiscardResults();
                }

                var result = new PatternsScanResult(diskStates, directoryStates, fileStates,
                    fileContentStates, registryKeyStates, registryDataStates);
                return result;
            }
            catch (Exception ex)
            {
                // Locals are cleared, the exception is reported and then rethrown;
                // SCANNING_FOR_SYSTEM_INFOS is still closed in the finally.
                diskStates = null;
                directoryStates = null;
                fileStates = null;
                registryKeyStates = null;
                registryDataStates = null;
                fileContentStates = null;
                var args = new ThreadExceptionEventArgs(ex);
                InvokeThreadException(args);
                throw ex;
            }
            finally
            {
                InvokeActionFinished(ActionStep.SCANNING_FOR_SYSTEM_INFOS);
            }
        }
        /// <summary>
        /// Runs up to 8 patterns at a time into a shared list locked per add. Because each factory
        /// scan takes lock(this), the registry data scans themselves still run one after another.
        /// The ++offset value only reaches the status update.
        /// </summary>
        private List<RegistryDataState> ScanForRegistryDataPatterns(List<CRegistryDataPattern> registryDataPatterns, List<RegistryKeyState> registryKeyStates, List<AbstractState> allExistingStates)
        {
            var returnList = new List<RegistryDataState>();
            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MAX_PARALLEL_THREADS };
            int count = registryDataPatterns.Count;
            int offset = 0;

            Parallel.ForEach(registryDataPatterns, parallelOptions, registryDataPattern =>
            {
                if (_abort)
                {
                    return;
                }
                InvokeScanningForRegistryData(registryDataPattern, count, ++offset);
                ScanForSingleRegistryDataPattern(registryDataPattern, registryKeyStates, returnList, allExistingStates);
            });
            return returnList;
        }
        /// <summary>
        /// Same shape as the registry data scan, but without lock(this), so up to 8 content
        /// factories scan at once.
        /// </summary>
        private List<FileContentState> ScanForFileContent(
            IEnumerable<CFileContentPattern> fileContentPatterns,
            List<FileState> fileStates)
        {
            var returnList = new List<FileContentState>();
            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MAX_PARALLEL_THREADS };
            int count = fileContentPatterns.Count();
            int offset = 0;
            Parallel.ForEach(fileContentPatterns, parallelOptions,
                fileContentPattern =>
                {
                    if (_abort)
                    {
                        return;
                    }
                    InvokeScanningForFileContent(fileContentPattern, count, ++offset);
                    ScanForSingleFileContentPattern(fileContentPattern, fileStates, returnList);
                });
            return returnList;
        }

        /// <summary>
        /// Scans for registry data states which match the given pattern
        /// </summary>
        private void ScanForSingleRegistryDataPattern(CRegistryDataPattern registryDataPattern,
            List<RegistryKeyState> registryKeyStates, List<RegistryDataState> returnList, List<AbstractState> allExistingStates)
        {
            // Built outside the try, so an exception from the constructor is not caught here and
            // leaves the parallel loop.
            var registryDataStateFactory = new RegistryDataStateFactory(registryDataPattern, registryKeyStates, allExistingStates);
            try
            {
                registryDataStateFactory.ScanStarted += RegistryDataScanStarted;
                registryDataStateFactory.StateCreated += RegistryDataStateCreated;
                registryDataStateFactory.ScanFinished += RegistryDataScanFinished;
                registryDataStateFactory.ThreadException += InvokeThreadExceptionFromRegistryDataStateFactory;

                lock (this)
                {
                    registryDataStateFactory.ExecuteScanForPattern();
                }
                // Locked because several parallel workers append to the same list.
                lock (returnList)
                {
                    returnList.AddRange(registryDataStateFactory.States);
                }
            }
            catch (Exception ex)
            {
                InvokeThreadException(new ThreadExceptionEventArgs(ex));
            }
            finally
            {
                // Handlers are always detached, so a factory cannot raise into this instance
                // afterwards.
                registryDataStateFactory.ScanStarted -= RegistryDataScanStarted;
                registryDataStateFactory.StateCreated -= RegistryDataStateCreated;
                registryDataStateFactory.ScanFinished -= RegistryDataScanFinished;
                registryDataStateFactory.ThreadException -= InvokeThreadExceptionFromRegistryDataStateFactory;
            }
        }

        /// <summary>
        /// Scans for file content states matching a given pattern
        /// </summary>
        private void ScanForSingleFileContentPattern(CFileContentPattern fileContentPattern, List<FileState> fileStates,
            List<FileContentState> returnList)
        {
            // Built outside the try, like the registry data factory, so constructor errors
            // propagate.
            var contentStateFactory = new FileContentStateFactory(fileContentPattern, fileStates);
            try
            {
                contentStateFactory.ScanStarted += FileContentScanStarted;
                contentStateFactory.StateCreated += InvokeFileContentStateCreated;
                contentStateFactory.ScanFinished += FileContentScanFinished;
                contentStateFactory.ThreadException += InvokeThreadExceptionFromFileStateFactory;
                contentStateFactory.ExecuteScanForPattern();
                lock (returnList)
                {
                    returnList.AddRange(contentStateFactory.States);
                }
            }
            catch (Exception ex)
            {
                InvokeThreadException(new ThreadExceptionEventArgs(ex));
            }
            finally
            {
                contentStateFactory.ScanStarted -= FileContentScanStarted;
                contentStateFactory.StateCreated -= InvokeFileContentStateCreated;
                contentStateFactory.ScanFinished -= FileContentScanFinished;
                contentStateFactory.ThreadException -= InvokeThreadExceptionFromFileStateFactory;
            }
        }
        /// <summary>
        /// Adapter that drops the sender so factory errors go through the normal ThreadException
        /// path.
        /// </summary>
        private void InvokeThreadExceptionFromFileStateFactory(object sender, ThreadExceptionEventArgs e)
        {
            InvokeThreadException(e);
        }
        private void InvokeThreadExceptionFromRegistryDataStateFactory(object sender, ThreadExceptionEventArgs e)
        {
            InvokeThreadException(e);
        }

        /// <summary>
        /// Scans for <see cref="RegistryKeyState"/>s which match the given
        /// <see cref="CRegistryPattern"/>s
        /// </summary>
        private List<RegistryKeyState> ScanForRegistryPatterns(IEnumerable<CRegistryPattern> registryPatterns)
        {
            var registryKeyStates = new List<RegistryKeyState>();
            foreach (CRegistryPattern registryPattern in registryPatterns)
            {
                if (_abort)
                {
                    break;
                }
                // Updates scan status before each pattern; registry scans do not print it.
                InvokeScanningForRegistryPattern(registryPattern);
                var stateFactory = new RegistryKeyStateFactory(registryPattern, _searchExceptions);
                try
                {
                    stateFactory.ScanStarted += RegistryStateScanStarted;
                    stateFactory.StateCreated += RegistryStateCreated;
                    stateFactory.ScanFinished += RegistryStateScanFinished;
                    stateFactory.ExecuteScanForPattern();
                    registryKeyStates.AddRange(stateFactory.States);
                }
                finally
                {
                    stateFactory.ScanStarted -= RegistryStateScanStarted;
                    stateFactory.StateCreated -= RegistryStateCreated;
                    stateFactory.ScanFinished -= RegistryStateScanFinished;
                }
            }
            return registryKeyStates;
        }

        /// <summary>
        /// Scans for <see cref="FileState"/>s which match the given
        /// <see cref="CFilePattern"/>s
        /// </summary>
        private List<FileState> ScanForFilePatterns(IEnumerable<CFilePattern> filePatterns, List<DiskState> diskStates,
            out List<DirectoryState> filesDirectoryStates, IDriveScanner driveScanner, List<CFileContentPattern> fileContentPatterns)
        {
            // The lists and the path set are shared by all parallel workers; directory states are
            // handed back through filesDirectoryStates.
            var returnList = new List<FileState>();
            var directoryStates = new List<DirectoryState>();
            int offset = 0;
            int elementsCount = filePatterns.Count();
            // One path set is shared by every file factory of this scan.
            ISet<string> fileStatesPaths = new HashSet<string>();
            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MAX_PARALLEL_THREADS };
            Parallel.ForEach(filePatterns, parallelOptions, filePattern =>
            {
                if (_abort)
                {
                    return;
                }
                InvokeScanningForFilePattern(filePattern, elementsCount, ++offset);
                ScanForSingleFilePattern(filePattern, diskStates, driveScanner,
                    fileContentPatterns, directoryStates, returnList, fileStatesPaths);
            });
            filesDirectoryStates = directoryStates;
            return returnList;
        }

        /// <summary>
        /// Scans for FileStates for a given file pattern
        /// </summary>
        private void ScanForSingleFilePattern(CFilePattern filePattern, List<DiskState> diskStates,
            IDriveScanner driveScanner, List<CFileContentPattern> fileContentPatterns,
            List<DirectoryState> filesDirectoryStates, List<FileState> fileStates, ISet<string> fileStatesPaths)
        {
            var stateFactory = new FileStateFactory(filePattern, diskStates,
                                                    _searchExceptions, driveScanner,
                                                    fileContentPatterns, fileStatesPaths);
            try
            {
                stateFactory.ScanStarted += FileStateScanStarted;
                stateFactory.StateCreated += InvokeFileStateCreated;
                stateFactory.ScanFinished += FileStateScanFinished;
                stateFactory.ExecuteScanForPattern();
                // Separate locks for the two shared lists, taken one after the other, never
                // nested.
                lock (fileStates)
                {
                    fileStates.AddRange(stateFactory.States);
                }
                lock (filesDirectoryStates)
                {
                    filesDirectoryStates.AddRange(stateFactory.DirectoryStates);
                }
            }
            catch (Exception ex)
            {
                InvokeThreadException(new ThreadExceptionEventArgs(ex));
            }
            finally
            {
                stateFactory.ScanStarted -= FileStateScanStarted;
                stateFactory.StateCreated -= InvokeFileStateCreated;
                stateFactory.ScanFinished -= FileStateScanFinished;
            }
        }

        /// <summary>
        /// Scan for Directories which match the given list of 
        /// <see cref="CDirectoryPattern"/>s
        /// </summary>
        private IEnumerable<DirectoryState> ScanForDirectoryPatterns(IEnumerable<CDirectoryPattern> directoryPatterns,
            List<DiskState> diskStates, bool rescanDrives, IDriveScanner driveScanner)
        {
            // Runs one pattern at a time; a failing pattern is reported and the loop continues.
            var returnList = new List<DirectoryState>();
            foreach (CDirectoryPattern pattern in directoryPatterns)
            {
                if (_abort)
                {
                    break;
                }
                var stateFactory = new DirectoryStateFactory(pattern, diskStates, rescanDrives, driveScanner);
                try
                {
                    stateFactory.ScanStarted += DirectoryStateScanStarted;
                    stateFactory.StateCreated += DirectoryStateCreated;
                    stateFactory.ScanFinished += DirectoryStateScanFinished;
                    stateFactory.ExecuteScanForPattern();
                    // Later factories get false; an exception skips this line, so the next pattern
                    // keeps the previous value.
                    rescanDrives = !RESCAN_DRIVES;
                    returnList.AddRange(stateFactory.States);
                }
                catch (Exception ex)
                {
                    InvokeThreadException(new ThreadExceptionEventArgs(ex));
                }
                finally
                {
                    stateFactory.ScanStarted -= DirectoryStateScanStarted;
                    stateFactory.StateCreated -= DirectoryStateCreated;
                    stateFactory.ScanFinished -= DirectoryStateScanFinished;
                }
            }
            return returnList;
        }

        /// <summary>
        /// Scans for <see cref="DiskState"/>s which match the given
        /// <see cref="CDiskPattern"/>s
        /// </summary>
        private List<DiskState> ScanForDiskPatterns(IEnumerable<CDiskPattern> diskPatterns)
        {
            // No catch here, so an error from a disk factory ends the disk phase and is reported
            // by ScanSystemForPatterns.
            var returnList = new List<DiskState>();
            foreach (CDiskPattern diskPattern in diskPatterns)
            {
                if (_abort)
                {
                    break;
                }
                var stateFactory = new DiskStateFactory(diskPattern);
                try
                {
                    stateFactory.ScanStarted += DiskStateScanStarted;
                    stateFactory.StateCreated += DiskStateCreated;
                    stateFactory.ScanFinished += DiskStateScanFinished;
                    stateFactory.ExecuteScanForPattern();
                    returnList.AddRange(stateFactory.States);
                }
                finally
                {
                    stateFactory.ScanStarted -= DiskStateScanStarted;
                    stateFactory.StateCreated -= DiskStateCreated;
                    stateFactory.ScanFinished -= DiskStateScanFinished;
                }
            }
            return returnList;
        }

        #endregion
        #region Events

        /// <summary>
        /// False means events are queued to the thread pool and can arrive in any order; true
        /// raises them on the thread doing the work, which may be holding a lock such as
        /// _syncLockDelete.
        /// </summary>
        public bool InvokeEventsSynchronus { private get; set; }
        public event EventHandler<TracesDeletedEventArgs> ChangingData;
        public event EventHandler Disposed;
        public event ThreadExceptionEventHandler ThreadException;
        public event ActionStepChanged ActionStarted;
        public event ActionStepChanged ActionFinished;
        public event EventHandler<SevenZip.FileNameEventArgs> FileCompressionStarted;
        public event EventHandler<SevenZip.ProgressEventArgs> Compressing;
        public event WashAndGoResultsCreated WashAndGoResultsCreated;
        public event EventHandler<TracesDeletedEventArgs> DeletingData;
        /// <summary>
        /// Always raised synchronously, and a handler's exception is logged rather than thrown.
        /// </summary>
        private void InvokeDisposedEvent()
        {
            if (Disposed == null)
            {
                return;
            }
            try
            {
                var eventArguments = new EventArgs();

                Disposed(this, eventArguments);
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
            }
        }
        private void InvokeChangingData(TracesDeletedEventArgs e)
        {
            // Copying to a local stops an unsubscribe between the null check and the call from
            // causing a null invocation.
            EventHandler<TracesDeletedEventArgs> handler = ChangingData;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(this, e);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(this, e));
        }
        private void InvokeDeletingData(TracesDeletedEventArgs e)
        {
            EventHandler<TracesDeletedEventArgs> handler = DeletingData;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(this, e);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(this, e));
        }
        private void InvokeFileCompressionStarted(SevenZip.FileNameEventArgs e)
        {
            EventHandler<SevenZip.FileNameEventArgs> handler = FileCompressionStarted;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(this, e);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(this, e));
        }

        /// <summary>
        /// Adapter matching the backup's event signature; the sender is replaced by this instance.
        /// </summary>
        private void InvokeFileCompressionStarted(object sender, SevenZip.FileNameEventArgs e)
        {
            InvokeFileCompressionStarted(e);
        }

        /// <summary>
        /// Adapter matching the backup's event signature.
        /// </summary>
        private void InvokeCompressing(object sender, SevenZip.ProgressEventArgs e)
        {
            InvokeCompressing(e);
        }

        private void InvokeCompressing(SevenZip.ProgressEventArgs e)
        {
            EventHandler<SevenZip.ProgressEventArgs> handler = Compressing;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(this, e);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(this, e));
        }
        /// <summary>
        /// Logs the exception first, even when nobody is subscribed.
        /// </summary>
        private void InvokeThreadException(ThreadExceptionEventArgs e)
        {
            Log.LogException("Thread Exception invoked:", e.Exception);
            ThreadExceptionEventHandler handler = ThreadException;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(this, e);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(this, e));
        }

        /// <summary>
        /// Records the step before raising the event, so a waiter sees it open at once. A step is
        /// stored at most once: started twice and finished once, it counts as closed.
        /// </summary>
        private void InvokeActionStarted(ActionStep actionStepType)
        {
            lock (_runningActions)
            {
                if (!_runningActions.Contains(actionStepType))
                {
                    _runningActions.Add(actionStepType);
                }
            }
            var handler = ActionStarted;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(actionStepType);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(actionStepType));
        }

        /// <summary>
        /// Removing a step that is not open does nothing, so closing twice is harmless.
        /// </summary>
        private void InvokeActionFinished(ActionStep actionStepType)
        {
            lock (_runningActions)
            {
                if (_runningActions.Contains(actionStepType))
                {
                    _runningActions.Remove(actionStepType);
                }
            }
            var handler = ActionFinished;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(actionStepType);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(actionStepType));
        }

        /// <summary>
        /// Raised after every action and scan that republishes results.
        /// </summary>
        private void InvokeWashAndGoResultsCreated(WgoResults results)
        {
            var handler = WashAndGoResultsCreated;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(results);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(results));
        }

        #region FILE_STATE
        /// <summary>
        /// Raised for each FileState a file factory creates, during the scan.
        /// </summary>
        public event StateFactory<CFilePattern, FileState>.DStateCreated FileStateCreated;
        private void InvokeFileStateCreated(FileState newState)
        {
            StateFactory<CFilePattern, FileState>.DStateCreated handler = FileStateCreated;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(newState);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(newState));
        }
        #endregion
        #region FILE_CONTENT_STATE
        /// <summary>
        /// Raised for each FileContentState a content factory creates.
        /// </summary>
        public event StateFactory<CFileContentPattern, FileContentState>.DStateCreated FileContentStateCreated;
        private void InvokeFileContentStateCreated(FileContentState newState)
        {
            StateFactory<CFileContentPattern, FileContentState>.DStateCreated handler = FileContentStateCreated;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(newState);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(newState));
        }
        #endregion
        #region FILE_STATE_REMOVED
        /// <summary>
        /// Uses the created-state delegate type but is raised for file states dropped because no
        /// content was found in them.
        /// </summary>
        public event StateFactory<CFilePattern, FileState>.DStateCreated FileStateRemoved;
        private void InvokeFileStateRemoved(FileState newState)
        {
            StateFactory<CFilePattern, FileState>.DStateCreated handler = FileStateRemoved;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(newState);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(newState));
        }
        #endregion
        #region CREATION_STATUS
        public event EventHandler<AbDriveScan.EventArgs.CreatingDatabaseEventArgs> NumberFilesScannedChanged;
        /// <summary>
        /// Public; updates with a file count of zero are not forwarded.
        /// </summary>
        public void InvokeNumberFilesScannedChanged(AbDriveScan.EventArgs.CreatingDatabaseEventArgs e)
        {
            EventHandler<AbDriveScan.EventArgs.CreatingDatabaseEventArgs> handler = NumberFilesScannedChanged;
            if (handler == null)
            {
                return;
            }
            if (e.NumberOfFilesScanned > 0)
            {
                if (InvokeEventsSynchronus)
                {
                    handler(this, e);
                    return;
                }
                ThreadPool.QueueUserWorkItem(c => handler(this, e));
            }
        }
        #endregion
        #region REGISTRY_KEY_STATE
        /// <summary>
        /// Raised through RegistryStateCreated for each key state found.
        /// </summary>
        public event StateFactory<CRegistryPattern, RegistryKeyState>.DStateCreated RegistryKeyStateCreated;
        private void InvokeRegistryStateCreated(RegistryKeyState newState)
        {
            StateFactory<CRegistryPattern, RegistryKeyState>.DStateCreated handler = RegistryKeyStateCreated;
            if (handler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                handler(newState);
                return;
            }
            ThreadPool.QueueUserWorkItem(o => handler(newState));
        }
        #endregion

        #endregion
        #region DiskState
        private void DiskStateScanStarted()
        {
        }
        private void DiskStateCreated(DiskState state)
        {
        }
        private void DiskStateScanFinished()
        {
        }
        #endregion
        #region DirectoryState
        private void DirectoryStateScanStarted()
        {
        }
        private void DirectoryStateCreated(DirectoryState state)
        {
        }
        private void DirectoryStateScanFinished()
        {
        }
        #endregion
        #region FileState
        private void FileStateScanStarted()
        {
        }
        private void FileStateScanFinished()
        {
        }
        #endregion
        #region RegistryState
        private void RegistryStateScanStarted()
        {
        }
        private void RegistryStateCreated(RegistryKeyState state)
        {
            InvokeRegistryStateCreated(state);
        }
        private void RegistryStateScanFinished()
        {
        }
        #endregion
        #region RegistryDataState
        private void RegistryDataScanStarted()
        {
        }
        private void FileContentScanStarted()
        {
        }
        private void RegistryDataStateCreated(RegistryDataState state)
        {
        }
        private void FileContentScanFinished()
        {
        }
        private void RegistryDataScanFinished()
        {
        }
        #endregion

        /// <summary>
        /// The drive scanner's own start and finish events map to the READING_DISK_INFORMATION
        /// step.
        /// </summary>
        private void DiskScanFinished(object sender, EventArgs e)
        {
            InvokeActionFinished(ActionStep.READING_DISK_INFORMATION);
        }
        private void DiskScanStarted(object sender, EventArgs e)
        {
            InvokeActionStarted(ActionStep.READING_DISK_INFORMATION);
        }
        /// <summary>
        /// Reported as ChangingData for the owning file with a fixed percentage of 1 and the
        /// action's offset.
        /// </summary>
        private void ChangingFileContent(FileContentState filecontent, long offset)
        {
            var eventArgs
                = new TracesDeletedEventArgs(filecontent.FileState, 1, offset);
            InvokeChangingData(eventArgs);
        }

        /// <summary>
        /// Increments the search count and shows the first regex and the category of the first
        /// parent directory before printing. Called from parallel loops, so output from several
        /// patterns can interleave.
        /// </summary>
        private void InvokeScanningForFilePattern(CFilePattern filePattern, int count, int offset)
        {
            if (filePattern == null)
            {
                return;
            }
            _scanStatus.NumberOfPerformedSeaches++;
            foreach (var regex in filePattern.FileRegexes)
            {
                _scanStatus.AdditionalInfo = regex;
                break;
            }
            foreach (var dir in filePattern.ParentDirectories)
            {
                _scanStatus.ApplicationName = dir.Category.Name;
                break;
            }
            PrintStatus();
        }

        /// <summary>
        /// Updates the status without printing it.
        /// </summary>
        private void InvokeScanningForRegistryPattern(CRegistryPattern registryPattern)
        {
            if (registryPattern == null)
            {
                return;
            }
            _scanStatus.NumberOfPerformedSeaches++;
            _scanStatus.ApplicationName = registryPattern.Category.Name;
            _scanStatus.AdditionalInfo = "Registry Key Id :" + registryPattern.Id;
        }

        /// <summary>
        /// Reports through the parent file pattern, which prints, then prints again, so each
        /// content pattern yields two status blocks.
        /// </summary>
        private void InvokeScanningForFileContent(CFileContentPattern fileContentPattern, int count, int offset)
        {
            InvokeScanningForFilePattern(fileContentPattern.ParentFilePattern, count, offset);
            PrintStatus();
        }

        /// <summary>
        /// Writes the current status to the console.
        /// </summary>
        private void PrintStatus()
        {
            Console.WriteLine("Application: " + ScanStatus.ApplicationName);
            Console.WriteLine("Info       : " + ScanStatus.AdditionalInfo);
            Console.WriteLine("Scan No.   : " + ScanStatus.NumberOfPerformedSeaches);
            Console.WriteLine("----");
        }

        /// <summary>
        /// Reported as the parent registry key pattern, which also increments the search count.
        /// </summary>
        private void InvokeScanningForRegistryData(CRegistryDataPattern registryDataPattern, int count, int offset)
        {
            InvokeScanningForRegistryPattern(registryDataPattern.ParentRegistryKey);
        }
    }
}
