using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ChuckCore.Helpers;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories {
    /// <summary>
    /// Finds files under each parent directory pattern on each matching drive and builds file and
    /// directory states for them.
    /// </summary>
    internal class FileStateFactory : StateFactory<CFilePattern, FileState> {
        /// <summary>
        /// Reserved up front because a scan can create very many directory states.
        /// </summary>
        private const int INITIAL_DIR_STATES_SIZE = 400000;
        private readonly List<DiskState> _diskStates;
        private readonly List<string> _searchExceptions;
        private readonly IDriveScanner _driveScanner;
        public readonly List<DirectoryState> DirectoryStates = new List<DirectoryState>(INITIAL_DIR_STATES_SIZE);
        private readonly List<CFileContentPattern> _fileContentPatterns;
        private ISet<string> _fileStatesPaths;
        /// <summary>
        /// Static, so paths seen as duplicates build up over every instance for the process
        /// lifetime.
        /// </summary>
        private static ISet<string> _duplicates = new HashSet<string>();

        public FileStateFactory(CFilePattern pattern, List<DiskState> diskStates, List<string> searchExceptions, IDriveScanner driveScanner, List<CFileContentPattern> fileContentPatterns, ISet<string> fileStatesPaths)
        : base(pattern) {
            _diskStates = diskStates;
            _searchExceptions = searchExceptions;
            _driveScanner = driveScanner;
            _fileContentPatterns = fileContentPatterns;
            _fileStatesPaths = fileStatesPaths;
        }

        internal override void ExecuteScanForPattern() {
            InvokeScanStarted();
            // Several disk states can share a letter, so the list is deduplicated to scan each
            // drive once.
            var matchingDriveLetters = _diskStates.Select(diskState => diskState.DriveLetter).ToList();
            //Remove duplicates from drive letters
            var tempMatchingDriveLetters = new List<char>();
            foreach (var driveLetter in matchingDriveLetters) {
                if (!tempMatchingDriveLetters.Contains(driveLetter))
                    tempMatchingDriveLetters.Add(driveLetter);
            }
            matchingDriveLetters = tempMatchingDriveLetters;
            foreach (var directoryPattern in Pattern.ParentDirectories) {
                foreach (var fileRegex in Pattern.FileRegexes) {
                    // Empty file regexes are skipped; a directory pattern with no directory
                    // regexes yields nothing.
                    if (string.IsNullOrEmpty(fileRegex)) continue;
                    var directoryRegexes = directoryPattern.DirectoryRegexes;
                    if (directoryRegexes != null && directoryRegexes.Count != 0) {
                        foreach (var directoryRegex in directoryRegexes) {
                            //Replace placeholdes in the possible values
                            var possibleFileRegexValues = FilePathHelper.ReplacePathPlaceholders(fileRegex);
                            foreach (var possibleFileRegex in possibleFileRegexValues) {
                                var replacedFileRegex = FilePathHelper.ReplaceRegistryKeyOrIniFileContentValues(possibleFileRegex);
                                if (string.IsNullOrEmpty(replacedFileRegex))
                                    continue;
                                var possibleDirRegexValues = FilePathHelper.ReplacePathPlaceholders(directoryRegex);
                                foreach (var possibleDirRegex in possibleDirRegexValues) {
                                    try {
                                        var replacedDirRegex = FilePathHelper.ReplaceRegistryKeyOrIniFileContentValues(possibleDirRegex);
                                        if (string.IsNullOrEmpty(replacedDirRegex)) continue;
                                        // A leading backslash is stripped so the path is relative
                                        // to the drive root; a lone "\" becomes empty and is
                                        // skipped.
                                        replacedDirRegex = replacedDirRegex.StartsWith("\\") ? replacedDirRegex.Substring(1) : replacedDirRegex;
                                        if (string.IsNullOrEmpty(replacedDirRegex)) continue;
                                        foreach (var driveLetter in matchingDriveLetters) {
                                            ExecuteScanForFilePattern(driveLetter, replacedDirRegex, replacedFileRegex, directoryPattern);
                                        }
                                    } catch (Exception ex) {
                                        // A failure in one directory expansion is reported and the
                                        // other expansions still run.
                                        var args = new ThreadExceptionEventArgs(ex);
                                        InvokeThreadException(args);
                                    }
                                }
                            }
                        }
                        continue;
                    }
                }
            }
            InvokeScanFinished();
        }

        private void ExecuteScanForFilePattern(char driveLetter, string repalcedDirectoryRegex, string replacedFileRegex, CDirectoryPattern directoryPattern) {
            var matchedFilesInFolder = _driveScanner.GetAllFilesInDirectory(driveLetter, repalcedDirectoryRegex, replacedFileRegex);
            if (matchedFilesInFolder == null || matchedFilesInFolder.Count() == 0) {
                return;
            }
            var curDiskState = _diskStates.Find(element => element.DriveLetter == driveLetter);

            foreach (var fileSystemEntry in matchedFilesInFolder) {
                // Entries with this suffix are browser history URLs, not files, and become
                // URI-based states.
                if (fileSystemEntry.EndsWith("Index.dat URL History Entry", StringComparison.CurrentCultureIgnoreCase)) {
                    try {
                        var historyEntry = fileSystemEntry;
                        // Removes a "c:\" prefix so the rest parses as a URI; the check is
                        // case-sensitive.
                        if (historyEntry.StartsWith(@"c:\")) historyEntry = historyEntry.Replace(@"c:\", "");
                        var uri = new Uri(historyEntry);
                        CreateFileStateFromUri(uri, directoryPattern, curDiskState);
                    }
                    catch(Exception ex) {
                        ActionPerformer.Log.LogException(ex);
                    }
                } else {
                    var fi = new FileInfo(fileSystemEntry);
                    if (!String.IsNullOrEmpty(fi.Name))
                        CreateFileStateFromFileInfo(fi, directoryPattern, curDiskState);
                }
            }

        }

        private void CreateFileStateFromUri(Uri uri, CDirectoryPattern directoryPattern, DiskState diskState) {
            var directoryState = new DirectoryState(diskState, uri, directoryPattern);
            DirectoryStates.Add(directoryState);
            CreateFileState(uri, directoryState.Disk, directoryState);
        }

        private void CreateFileStateFromFileInfo(FileInfo fi, CDirectoryPattern directoryPattern, DiskState diskState) {
            var currentFileName = fi.FullName;
            if (String.IsNullOrEmpty(currentFileName)) {
                return;
            }

            currentFileName = currentFileName.ToLowerInvariant();
            // Paths holding any search exception text are skipped, except files ending in
            // "abcommons.dll", which are always kept.
            if (_searchExceptions != null && !currentFileName.EndsWith("abcommons.dll") && _searchExceptions.Any(exception => currentFileName.Contains(exception)))
                return;

            // A file whose last access is older than MinAgeInTicks is skipped; zero or less turns
            // the age check off.
            if (Pattern.MinAgeInTicks > 0 && CheckFileIsOlderThanMaxAge(fi, Pattern.MinAgeInTicks))
                return;

            var directoryState = CreateNewDirectoryState(fi, directoryPattern, diskState);
            CreateFileState(fi, directoryState.Disk, directoryState);
        }

        private bool CheckFileIsOlderThanMaxAge(FileInfo fileInfo, long maxAgeInTicks) {
            if (!fileInfo.Exists) return false;
            // The age comes from LastAccessTime, and its milliseconds are compared with the tick
            // limit; e.g. a limit of 60000 skips files last accessed over a minute ago.
            var fileAge = DateTime.Now - fileInfo.LastAccessTime;

            var fileAgeInMilliseconds = fileAge.TotalMilliseconds;
            if (fileAgeInMilliseconds > maxAgeInTicks)
                return true;
            return false;
        }


        private void CreateFileState(FileInfo file, DiskState disk, DirectoryState directoryState) {
            var fileState = new FileState(file, disk, directoryState, Pattern, Pattern.DeletePrevented);

            var filePatternIsConnectedWithFilePatternContent = _fileContentPatterns.Where(element => element.ParentFilePattern.Id == Pattern.Id).Any();
            fileState.IsFileContentPatternExisting = filePatternIsConnectedWithFilePatternContent;

            if (IsFileStateUnknown(fileState))
                AddState(fileState, !filePatternIsConnectedWithFilePatternContent);
        }

        private void CreateFileState(Uri uri, DiskState disk, DirectoryState directoryState) {
            var fileState = new FileState(uri, disk, directoryState, Pattern, Pattern.DeletePrevented);

            var filePatternIsConnectedWithFilePatternContent = _fileContentPatterns.Where(element => element.ParentFilePattern.Id == Pattern.Id).Any();
            fileState.IsFileContentPatternExisting = filePatternIsConnectedWithFilePatternContent;

            if (IsFileStateUnknown(fileState))
                AddState(fileState, !filePatternIsConnectedWithFilePatternContent);
        }

        /// <summary>
        /// Returns true the first time a path is seen across all factories sharing
        /// _fileStatesPaths, and records repeats; a content-linked state always returns true and is
        /// not recorded.
        /// </summary>
        private bool IsFileStateUnknown(FileState fs) {
            lock (_fileStatesPaths) {
                if (fs.IsFileContentPatternExisting)
                    return true;

                var fsPath = fs.FileName;
                if (_fileStatesPaths.Contains(fsPath)) {
                    _duplicates.Add(fsPath);
                    return false;
                }
                _fileStatesPaths.Add(fsPath);
                return true;
            }
        }


        private DirectoryState CreateNewDirectoryState(FileInfo fi, CDirectoryPattern directoryPattern, DiskState diskState) {
            // Drops the drive prefix, e.g. "C:\Temp\x" gives "\Temp\x"; a missing directory name
            // maps to the root.
            string path = string.IsNullOrEmpty(fi.DirectoryName) ? @"\" : fi.DirectoryName.Substring(2);

            // Reuses an existing state for the same path on the same disk, compared ignoring case,
            // even if it came from another directory pattern.
            foreach (var directoryState in DirectoryStates.Where(directoryState => directoryState.Disk == diskState && directoryState.Path.Equals(path, StringComparison.CurrentCultureIgnoreCase)))
                return directoryState;

            var newDirectoryState = new DirectoryState(diskState, path, directoryPattern);
            DirectoryStates.Add(newDirectoryState);

            return newDirectoryState;
        }
    }
}
