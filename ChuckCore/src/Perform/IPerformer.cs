using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AbDriveScan.EventArgs;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform.BackupTool;
using ChuckCore.Perform.StateFactories;
using SevenZip;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Performs the search or the deletion process.
    /// </summary>
    public interface IPerformer
    {
        event EventHandler Disposed;
        event ThreadExceptionEventHandler ThreadException;

        /// <summary>
        /// Is triggered when an action step started
        /// </summary>
        event ActionStepChanged ActionStarted;

        /// <summary>
        /// Is triggered when an action step finished
        /// </summary>
        event ActionStepChanged ActionFinished;

        /// <summary>
        /// Is triggered when a file is added to the compressed file.
        /// </summary>
        event EventHandler<FileNameEventArgs> FileCompressionStarted;

        /// <summary>
        /// Is triggered when more data has been compressed for the current file.
        /// </summary>
        event EventHandler<ProgressEventArgs> Compressing;

        event WashAndGoResultsCreated WashAndGoResultsCreated;
        event EventHandler<TracesDeletedEventArgs> DeletingData;

        /// <summary>
        /// Event that is triggered when data is changed
        /// </summary>
        event EventHandler<TracesDeletedEventArgs> ChangingData;

        event StateFactory<CFilePattern, FileState>.DStateCreated FileStateCreated;
        event StateFactory<CFileContentPattern, FileContentState>.DStateCreated FileContentStateCreated;
        event StateFactory<CFilePattern, FileState>.DStateCreated FileStateRemoved;

        /// <summary>
        /// Is invoked if there is new progress in the number of scanned files
        /// </summary>
        event EventHandler<CreatingDatabaseEventArgs> NumberFilesScannedChanged;

        event StateFactory<CRegistryPattern, RegistryKeyState>.DStateCreated RegistryKeyStateCreated;

        /// <summary>
        /// Patterns that are used for the scans.
        /// </summary>
        List<CPattern> Patterns { get; }

        /// <summary>
        /// Setting this makes the drive scan work without the SQLite database.
        /// </summary>
        bool DoNotUseSqliteDatabase { set; }

        SystemScanStatus ScanStatus { get; }

        /// <summary>
        /// When true, events are raised on the performing thread rather than posted asynchronously.
        /// </summary>
        bool InvokeEventsSynchronus { set; }

        bool UseMemoryDatabaseWhenScanningDrives { set; }

        DirectoryInfo BackupDestionationDirectory { get; set; }

        IBackup LastBackup { get; }

        Uri BackupDestinationUri { set; }

        /// <summary>
        /// The synclock object is passed through to guard shared deletion work.
        /// </summary>
        void ExecuteAsync(object synclock);

        /// <summary>
        /// Keys in ignoredPatternIds are pattern ids excluded from the run; null ignores nothing.
        /// </summary>
        void Execute(object synclock, IDictionary<long, bool> ignoredPatternIds = null);

        /// <summary>
        /// Scans only and returns the matches without deleting them.
        /// </summary>
        PatternsScanResult ScanSystemForPatterns(IDictionary<long, bool> ignoredPatternIds = null);

        /// <summary>
        /// Shredding uses BrucesThreePass unless another method is given.
        /// </summary>
        void ExecuteGroup(object synclock, CGroup cGroup, global::Shredder.Shredder.DeleteMethods deleteMethod = global::Shredder.Shredder.DeleteMethods.BrucesThreePass);

        void ExecuteGroupWithName(object synclock, string cGroupName, global::Shredder.Shredder.DeleteMethods deleteMethod = global::Shredder.Shredder.DeleteMethods.BrucesThreePass, IDictionary<long, bool> ignodedPatternIds = null);

        void ExecuteGroupAsync(object synclock, CGroup cGroup, global::Shredder.Shredder.DeleteMethods deleteMethod = global::Shredder.Shredder.DeleteMethods.BrucesThreePass);

        /// <summary>
        /// This overload has no shredding-method parameter.
        /// </summary>
        void ExecuteGroupWithName(object syncLock, string groupName, IDictionary<long, bool> ignoredPatternIds);

        /// <summary>
        /// The size limit is passed to the backup as its maximum file size in bytes.
        /// </summary>
        long MaxBackupFileSize { get; set; }

        string BackupUserDefinedPassword { get; set; }

        void Abort();
    }
}
