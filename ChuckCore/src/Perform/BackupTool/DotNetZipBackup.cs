/*
 * Packs a queue of files into one password-protected zip archive with DotNetZip and reports
 * byte-based progress through three events. Callers queue files through AddBackupTask or the
 * FilesToBeSaved setter, which keep a lowercased, de-duplicated list of existing paths. RunBackup
 * then adds each file under a directory path made from its drive and folders, and saves the
 * archive. While saving, it turns the library's per-entry byte counts into overall percentages and
 * blocks until the save reports completion. AddFile opens an archive that already exists and adds
 * or replaces a single file in it. A static lock keeps RunBackup and AddFile from running at the
 * same time, across all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ChuckCore.Helpers;
using ChuckCore.Model;
using Ionic.Zip;
using SevenZip;

namespace ChuckCore.Perform.BackupTool
{
    /// <summary>
    /// Files that fail during queuing or zipping are collected in a list that callers read after
    /// the run.
    /// </summary>
    public class DotNetZipBackup :IBackup
    {
        #region CreateBackupEventHandler

        /// <summary>
        /// Raised with the current entry name and its overall percentage, and once more at the end
        /// with the name "complete" and 100.
        /// </summary>
        public event EventHandler<FileNameEventArgs> FileCompressionStarted;
        public event EventHandler<ProgressEventArgs> Compressing;
        public event EventHandler<EventArgs> CompressionFinished;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed on another thread
        /// between the null check and the call cannot cause a null reference.
        /// </summary>
        private void InvokeFileCompressionStarted(FileNameEventArgs e)
        {
            EventHandler<FileNameEventArgs> handler = FileCompressionStarted;
            if (handler != null) handler(this, e);
        }
        private void InvokeCompressing(ProgressEventArgs e)
        {
            EventHandler<ProgressEventArgs> handler = Compressing;
            if (handler != null) handler(this, e);
        }
        private void InvokeCompressionFinished(EventArgs e)
        {
            EventHandler<EventArgs> handler = CompressionFinished;
            if (handler != null) handler(this, e);
        }
        #endregion

        /// <summary>
        /// A null assignment is ignored. Any other list replaces the stored states and rebuilds the
        /// path queue from scratch, so files that were queued earlier are dropped.
        /// </summary>
        public List<FileState> FilesToBeSaved
        {
            get { return _filesToBeSavedStates; }
            set
            {
                if (value == null) return;
                _filesToBeSavedStates = value;
                _filesToBackup.Clear();
                // Each file goes through AddBackupTask, so files that do not exist on disk and
                // repeated paths do not reach the queue.
                foreach (FileState file in _filesToBeSavedStates)
                {
                    AddBackupTask(file.FileInfoObject);
                }
            }
        }
        public Model.Patterns.CGroup BackupGroup { get; set; }

        /// <summary>
        /// Returns the live internal list, which holds lowercased full paths.
        /// </summary>
        public List<string> GetListOfFilesToBeSaved()
        {
            return _filesToBackup;
        }
        /// <summary>
        /// Also the live list. RunBackup clears it at the start of each run, so read it after the
        /// run ends.
        /// </summary>
        public List<string> GetListOfFailedFiles()
        {
            return _failedFiles;
        }

        /// <summary>
        /// When this is null or empty, both RunBackup and AddFile use a built-in password instead.
        /// </summary>
        public string UserDefinedPassword { get; set; }

        #region member
        /// <summary>
        /// The queued paths, stored in lowercase. The list is also the lock object that serializes
        /// queuing against RunBackup's pass over it.
        /// </summary>
        private readonly List<string> _filesToBackup = new List<string>();
        private readonly List<string> _failedFiles = new List<string>();
        /// <summary>
        /// Paths that could not be added or that the zip library reported errors for. Cleared at
        /// the start of each run.
        /// </summary>
        private readonly List<string> _doNotSaveFilePaths = new List<string>();
        /// <summary>
        /// Maps an archive entry name to the bytes read for it so far. Summing the values gives the
        /// total bytes processed across the whole save.
        /// </summary>
        private readonly Dictionary<string, double> _filePathToSizeSavedOffsetMapping = new Dictionary<string, double>();
        private List<FileState> _filesToBeSavedStates;
        /// <summary>
        /// The last percentage reported, so each progress event can also carry the change since the
        /// previous one.
        /// </summary>
        private byte _oldProgress = 0;
        /// <summary>
        /// The sum of the uncompressed sizes of every file added to the archive, used as the
        /// denominator for progress.
        /// </summary>
        private double _bytesToBeSaveCount;
        private bool _abort;
        /// <summary>
        /// This lock is static, so a backup and an AddFile call on different instances still
        /// exclude each other.
        /// </summary>
        private static readonly object SyncLockCreateBackup = new object();
        /// <summary>
        /// Created fresh for each run. It is signalled by the progress handler when the library
        /// reports that saving is complete.
        /// </summary>
        private AutoResetEvent _areZipCompleted;
        private  readonly Uri _backupDestinatioUri;
        #endregion

        #region ctor
        /// <summary>
        /// A null directory means the global default backup directory is used. A directory that is
        /// given but does not exist throws at once.
        /// </summary>
        public DotNetZipBackup(DirectoryInfo backupDestinatioDirectoryInfo)
        {
            _abort = false;
            if (backupDestinatioDirectoryInfo != null && !Directory.Exists(backupDestinatioDirectoryInfo.FullName))
            {
                throw new ArgumentException("Backup destination directory '"+ backupDestinatioDirectoryInfo.FullName+"' not found!");
            }
            string directory = backupDestinatioDirectoryInfo != null ? backupDestinatioDirectoryInfo.FullName : GlobalVariables.BackupsDefaultDirectory;
            string filename = GenerateBackupFileName();
            // The archive path is fixed at construction, so every RunBackup on this instance
            // writes to the same file name.
            _backupDestinatioUri = new Uri(Path.Combine(directory, filename));
        }
        public DotNetZipBackup(Uri backupDestinatioUri)
        {
            _abort = false;
            _backupDestinatioUri = backupDestinatioUri;
        }
        #endregion

        #region GenerateBackupFileName
        /// <summary>
        /// The name combines day-month-year and hour-minute-second with an underscore and ends in
        /// ".bk". Two instances made within the same second therefore get the same name.
        /// </summary>
        private string GenerateBackupFileName()
        {
            string name = "Backup_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + ".bk";
            return name;
        }
        #endregion

        #region RunBackup
        /// <summary>
        /// A maxFileSizeInByte of long.MaxValue disables the size check. A null destination throws
        /// before the try block, so CompressionFinished is not raised in that case.
        /// </summary>
        public void RunBackup(long maxFileSizeInByte)
        {
            if(_backupDestinatioUri==null)
            {
                throw new ArgumentException("Can't start backup : _backupDestinatioUri==null");
            }

            try
            {
                lock (SyncLockCreateBackup)
                {
                    // Per-run state is reset inside the lock, so a run happening concurrently
                    // cannot see it half cleared.
                    _filePathToSizeSavedOffsetMapping.Clear();
                    _doNotSaveFilePaths.Clear();
                    if (GlobalVariables.BackupsDefaultDirectory != null && !Directory.Exists(GlobalVariables.BackupsDefaultDirectory))
                    {
                        Directory.CreateDirectory(GlobalVariables.BackupsDefaultDirectory);
                    }
                    // The destination folder is created when it is missing, so the later Save does
                    // not fail for lack of a directory.
                    var fileinfo = new FileInfo(_backupDestinatioUri.LocalPath);
                    if (fileinfo.Directory != null && !fileinfo.Directory.Exists)
                    {
                        fileinfo.Directory.Create();
                    }
                    // Resetting this makes the first progress delta of the run measure from zero.
                    _oldProgress = 0;
                    _failedFiles.Clear();

                    lock (_filesToBackup)
                    {
                        using (var zip = new ZipFile())
                        {
                            try
                            {
                                // Temporary files for the save go to the folder chosen by
                                // GetTempFileFolder.
                                zip.TempFileFolder = GetTempFileFolder();
                                // Zip64 is always on, so archives over 4 GB or with very many
                                // entries can still be written.
                                zip.UseZip64WhenSaving = Zip64Option.Always;
                                zip.UseUnicodeAsNecessary = true;
                                // The event starts unsignalled. It must exist before any progress
                                // callback can call Set on it.
                                _areZipCompleted = new AutoResetEvent(false);
                                zip.SaveProgress += ZipSaveProgressHandler;
                                zip.BufferSize = 327680;
                                // With InvokeErrorEvent, a file that cannot be read raises
                                // ZipError instead of throwing. ZipErrorHandler then marks that
                                // entry to be skipped.
                                zip.ZipErrorAction = ZipErrorAction.InvokeErrorEvent;
                                zip.ZipError += ZipErrorHandler;
                                zip.Password = string.IsNullOrEmpty(UserDefinedPassword) ? "BACKUP_ARCHIVE_PASSWD" : UserDefinedPassword;
                                // Keyed by full path, it records each file's uncompressed size
                                // once. The sizes are summed into the progress total.
                                var filePathToNotCompressedFileSize = new Dictionary<string, double>();
                                // A case-insensitive guard against adding one path twice, because
                                // the library rejects duplicate entry names.
                                ISet<string> filesAlreadyInZip = new HashSet<string>();
                                foreach (string sfile in _filesToBackup)
                                {
                                    // Abort stops the queuing loop at the next file. Files already
                                    // added are still saved, unless the progress handler cancels
                                    // the save.
                                    if (_abort)
                                        break;

                                    try
                                    {
                                        var file = new FileInfo(sfile);

                                        var directoryName = file.DirectoryName;
                                        // The colon after a drive letter is removed so the path
                                        // can serve as a folder inside the archive, for example
                                        // "C:\Data\Docs" becomes "c\data\docs" after lowercasing.
                                        directoryName = directoryName[1] == ':' ? directoryName.Remove(1, 1) : directoryName;
                                        directoryName = directoryName.ToLowerInvariant();
                                        double notCompressedFileSize = file.Length;

                                        // With a limit of 1000 bytes, a 1500-byte file is skipped
                                        // and only logged. A 1000-byte file is included.
                                        if (maxFileSizeInByte == long.MaxValue ||  (maxFileSizeInByte<long.MaxValue && notCompressedFileSize<=maxFileSizeInByte))
                                        {
                                         
                                            string lowerCaseFilePath = file.FullName.ToLowerInvariant();

                                            //try to avoid, to add the same file to the zip twice
                                            if (!filePathToNotCompressedFileSize.ContainsKey(file.FullName))
                                            {
                                                filePathToNotCompressedFileSize.Add(file.FullName, notCompressedFileSize);
                                            }
                                            if (!filesAlreadyInZip.Contains(lowerCaseFilePath))
                                            {
                                                zip.AddFile(file.FullName, directoryName);
                                                filesAlreadyInZip.Add(lowerCaseFilePath);
                                            }
                                            else
                                            {
                                                ActionPerformer.Log.LogErrorMessage("Not saving file '" + lowerCaseFilePath + " twice in backup.");
                                            }
                                        }
                                        else
                                        {
                                            ActionPerformer.Log.LogInfo("Skipping backup of " + sfile + " because it is bigger than the max size (" + maxFileSizeInByte +")");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A file that cannot be inspected, such as one deleted
                                        // after it was queued, is recorded as failed, and the loop
                                        // moves on to the next file.
                                        ActionPerformer.Log.LogInfo("Can't backup file.",ex);
                                        if (!_doNotSaveFilePaths.Contains(sfile))
                                            _doNotSaveFilePaths.Add(sfile);
                                        if (!_failedFiles.Contains(sfile))
                                            _failedFiles.Add(sfile);
                                    }
                                }

                                // This total must be set before Save starts, because the progress
                                // handler divides by it during the save.
                                _bytesToBeSaveCount = filePathToNotCompressedFileSize.Sum(e => e.Value);
                                var destinationFileInfo = new FileInfo(_backupDestinatioUri.LocalPath);
                                if (destinationFileInfo.Directory != null && !destinationFileInfo.Directory.Exists)
                                {
                                    destinationFileInfo.Directory.Create();
                                }
                                // Saving reads the source files now and raises the SaveProgress
                                // and ZipError callbacks during this call.
                                zip.Save(_backupDestinatioUri.LocalPath);
                                // This blocks until Saving_Completed has set the event. The event
                                // is created unsignalled just before the handlers are attached, so
                                // an earlier run cannot release this wait. A save cancelled after
                                // Abort raises no Saving_Completed, so it is not waited for.
                                if (!_abort)
                                    _areZipCompleted.WaitOne();
                            }
                            catch (DirectoryNotFoundException ex)
                            {
                                throw new DirectoryNotFoundException("Cant find Directory '"+_backupDestinatioUri.LocalPath+"'.",ex);
                            }
                            catch (Exception ex)
                            {
                                ActionPerformer.Log.LogInfo("Can't backup files.", ex);
                                throw;
                            }
                            finally
                            {
                                // The handlers are detached even on failure, so a disposed zip
                                // does not keep references to this instance.
                                zip.SaveProgress -= ZipSaveProgressHandler;
                                zip.ZipError -= ZipErrorHandler;

                                //finalize
                                var filenameEventArgs = new SevenZip.FileNameEventArgs("complete", 100);
                                // Progress is forced to 100 by passing equal done and total
                                // values. An empty backup uses 1 for both to avoid reporting from
                                // a zero total.
                                double count = _bytesToBeSaveCount> 0? _bytesToBeSaveCount : 1;
                                CalculateProgressAndInvokeEvents(count, count, zip.Entries.Count);
                                InvokeFileCompressionStarted(filenameEventArgs);
                                // The archive's absence is reported as fatal through the logger,
                                // but the method does not throw here.
                                if (!File.Exists(_backupDestinatioUri.LocalPath) && (ActionPerformer.Log != null))
                                {
                                    ActionPerformer.Log.HandleFatalException(new System.Exception("Backup file '" + _backupDestinatioUri.LocalPath + "'was not created"));
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // On any failure, every queued path is appended to the failed list, on top of any
                // that were already recorded individually.
                _failedFiles.AddRange(_filesToBackup);
                if (ActionPerformer.Log != null)
                {
                    ActionPerformer.Log.LogInfo("Can't backup file.", ex);
                }
                throw;
            }
            finally
            {
                // CompressionFinished is raised on both success and failure, after the final
                // progress events.
                var traceEvent = new EventArgs();
                InvokeCompressionFinished(traceEvent);
            }
        }

        /// <summary>
        /// Runs on the library's save callbacks. Besides turning byte counts into progress events,
        /// it is the only place that signals the completion wait.
        /// </summary>
        private void ZipSaveProgressHandler(object sender, SaveProgressEventArgs e)
        {
            // Setting Cancel makes the library stop the save at its next progress point after
            // Abort.
            if (_abort && !e.Cancel)
            {
                e.Cancel = true;
            }
            if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                return;
            }
            if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead)
            {

                // Negative byte counts are skipped so they cannot pull the summed total down.
                if (e.BytesTransferred < 0)
                    return;

                if (e.CurrentEntry == null)
                    return;

                // The value for an entry is replaced rather than added to, because
                // BytesTransferred is a running count for the current entry. Summing the latest
                // count of every entry gives the total for the whole archive.
                if (_filePathToSizeSavedOffsetMapping.ContainsKey(e.CurrentEntry.FileName))
                {
                    _filePathToSizeSavedOffsetMapping[e.CurrentEntry.FileName] = e.BytesTransferred;
                }
                else
                {
                    _filePathToSizeSavedOffsetMapping.Add(e.CurrentEntry.FileName, e.BytesTransferred);
                }
                // For example, entries at 300 and 200 bytes give 500 done out of a total of 1000,
                // which is 50 percent.
                double doneOffset = _filePathToSizeSavedOffsetMapping.Sum(entry => entry.Value);

                CalculateProgressAndInvokeEvents(_bytesToBeSaveCount, doneOffset, e.EntriesTotal);
                // The same percentage is recomputed here for the file event. A zero total yields 0
                // instead of dividing by zero.
                var progress = (int)((_bytesToBeSaveCount == 0) ? 0 : ((doneOffset * 100) / _bytesToBeSaveCount));
                var eventArgs = new SevenZip.FileNameEventArgs(e.CurrentEntry.FileName,(byte) progress);
                InvokeFileCompressionStarted(eventArgs);
            }
            else if (e.EventType == ZipProgressEventType.Saving_Completed)
            {
                // Releases the WaitOne in RunBackup.
                if (_areZipCompleted != null)
                {
                    _areZipCompleted.Set();
                }
            }
        }

        /// <summary>
        /// The entry is set to Skip, so one unreadable file does not abort the whole archive. Its
        /// path is recorded once in each of the two failure lists.
        /// </summary>
        private void ZipErrorHandler(object sender, ZipErrorEventArgs e)
        {
            if (e != null && e.CurrentEntry != null)
            {
                e.CurrentEntry.ZipErrorAction = ZipErrorAction.Skip;
                ActionPerformer.Log.LogInfo("Skipping to zip file " + e.CurrentEntry.FileName + ".");
            }
            if (e != null && !string.IsNullOrEmpty(e.FileName))
            {
                if (!_doNotSaveFilePaths.Contains(e.FileName))
                    _doNotSaveFilePaths.Add(e.FileName);
                if (!_failedFiles.Contains(e.FileName))
                    _failedFiles.Add(e.FileName);
            }
        }
        #endregion //RunBackup

        #region AddFile

        public void AddBackupTask(FileInfo file)
        {
            if (file == null)
                return;
            string lowercaseFilePath;
            lowercaseFilePath = file.FullName;
            if (string.IsNullOrEmpty(lowercaseFilePath))
                return;
            lowercaseFilePath = lowercaseFilePath.ToLowerInvariant();

            lock (_filesToBackup)
            {
                if (!File.Exists(lowercaseFilePath))
                {
                    return;
                }
                if (!_filesToBackup.Contains(lowercaseFilePath))
                {
                    _filesToBackup.Add(lowercaseFilePath);
                }
            }
        }

        /// <summary>
        /// Adds file to existing archive
        /// </summary>
        /// <param name="file">The file you want to add</param>
        /// <param name="backupFile">path to archive</param>
        /// <param name="addFileToRootDirectoryInZipFile">specify if the file should be added to the root directory of the archive</param>
        public void AddFile(Uri file, Uri backupFile, bool addFileToRootDirectoryInZipFile)
        {
            // Unlike RunBackup, the archive must already exist. It is saved back in place to its
            // own path.
            if (file == null)
                throw new ArgumentException("Argument is null", "file");
            if (backupFile == null)
                throw new ArgumentException("Argument is null", "backupfile");
            lock (SyncLockCreateBackup)
            {
                // The archive is opened under the same static lock, so it cannot be rewritten
                // while a backup is being written.
                using (ZipFile zip = ZipFile.Read(backupFile.LocalPath)) //ZipFile
                {
                    zip.TempFileFolder = GetTempFileFolder();
                    zip.UseZip64WhenSaving = Zip64Option.Always;
                    zip.UseUnicodeAsNecessary = true;
                    zip.Password = string.IsNullOrEmpty(UserDefinedPassword) ? "BACKUP_ARCHIVE_PASSWD" : UserDefinedPassword;

                    string directoryName;
                    //if archive is in same dir as file, or in root of the archive, the directory will be:
                    if (addFileToRootDirectoryInZipFile)
                    {
                        // "\\" places the file at the top level of the archive.
                        directoryName = "\\";
                    }
                    else
                    {
                        // The entry folder is built from the file's whole path, including its
                        // name, with the drive colon removed.
                        directoryName = file.LocalPath[1] == ':' ? file.LocalPath.Remove(1, 1) : file.LocalPath;
                    }
                    try
                    {
                        // If this fails, for example because an entry with that name already
                        // exists, UpdateFile is tried next, and after that a remove followed by a
                        // fresh add.
                        zip.AddFile(file.LocalPath, directoryName);
                    }
                    catch (Exception exFirst)
                    {
                        try
                        {
                            if (ActionPerformer.Log != null)
                            {
                                ActionPerformer.Log.LogException("Error adding file to backup. Trying Update.", exFirst);
                            }
                            zip.UpdateFile(file.LocalPath, directoryName);
                        }
                        catch (Exception ex)
                        {
                            if (ActionPerformer.Log != null)
                            {
                                ActionPerformer.Log.LogException("Error updating file to backup. Trying to remove and add again.", ex);
                            }
                            // The search picks the first entry whose name matches the file's bare
                            // name, ignoring case. A null entry in the collection is taken as the
                            // match as well.
                            ZipEntry entry = null;
                            if (zip.Entries != null)
                            {
                                foreach (ZipEntry candidate in zip.Entries)
                                {
                                    if (candidate != null)
                                    {
                                        var fi = new FileInfo(file.LocalPath);
                                        if (!candidate.FileName.Equals(fi.Name, StringComparison.CurrentCultureIgnoreCase))
                                            continue;
                                    }
                                    entry = candidate;
                                    break;
                                }
                            }

                            zip.RemoveEntry(entry);
                            zip.AddFile(file.LocalPath, directoryName);
                        }
                    }
                    // Save with no argument writes back to the file the archive was read from.
                    zip.Save();
                }

            }

        }
        #endregion

        #region TempFileFolder
        /// <summary>
        /// Candidate folders are tried in a fixed order: two fixed Windows temp paths, then "temp"
        /// under local application data. The current directory "." is used when none of them
        /// exists.
        /// </summary>
        private string GetTempFileFolder()
        {
            string tempFileFolder = @"c:\windows\temp\";
            if (Directory.Exists(tempFileFolder))
                return tempFileFolder;
            tempFileFolder = @"c:\win\temp\";
            if (Directory.Exists(tempFileFolder))
                return tempFileFolder;
            tempFileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"temp");
            if (Directory.Exists(tempFileFolder))
                return tempFileFolder;
            return @".";
        }
        #endregion //TempFileFolder
        #region Calculate Progress and invoke events

        /// <summary>
        /// Computes an integer percentage of count and raises Compressing with it and with the
        /// change since the last call. For example, 50 of 200 gives 25, and with an earlier value
        /// of 10 the change is 15.
        /// </summary>
        private void CalculateProgressAndInvokeEvents(double count, double doneOffset, int elementsDone)
        {
            byte progress;
            // A zero total counts as complete.
            if (count == 0)
            {
                progress = 100;
            }
            else
            {
                progress = (byte)((doneOffset == 0) ? 0 : ((doneOffset * 100) / count));
            }
            // The change is cast to byte, so it is only meaningful when the progress has not gone
            // down since the previous event.
            var eventArgs = new ProgressEventArgs(progress, (byte)(progress - _oldProgress), elementsDone) { BytesProcessed = doneOffset, BytesCount = count };
            InvokeCompressing(eventArgs);
            _oldProgress = progress;
        }

        #endregion //Calculate Progress and invoke events

        #region Abort
        /// <summary>
        /// Sets a flag that is checked in the queuing loop of RunBackup and in the save progress
        /// handler. When the flag is set, RunBackup does not wait for the save to complete.
        /// </summary>
        public void Abort()
        {
            _abort = true;
        }
        #endregion
    }
}
