using System;
using System.Collections.Generic;
using System.IO;
using ChuckCore.ErrorHandling;
using ChuckCore.Helpers;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform.Shredder;

namespace ChuckCore.Model
{
    /// <summary>
    /// A file that matched a file pattern, or a URL history entry (URI form, no FileInfoObject).
    /// </summary>
    public class FileState : DiskDataState, ICountableEntriesState
    {
        private readonly CFilePattern _filePattern;
        private readonly long _size;

        public FileState(FileInfo fileInfo, DiskState disk, DirectoryState directory, CFilePattern filePattern, bool deletePrevented)
            : base(disk, deletePrevented)
        {
            FileInfoObject = fileInfo;
            Directory = directory;
            _filePattern = filePattern;
            // FileInfo.Length throws for a missing file, so a file gone before construction gets
            // size 0; the size is not reread later.
            _size = fileInfo.Exists ? fileInfo.Length : 0;
            NumberOfCountableEntries = 1;
        }

        public FileState(Uri uri, DiskState disk, DirectoryState directory, CFilePattern filePattern, bool deletePrevented)
            : base(disk, deletePrevented)
        {
            // URI entries keep size 0 and have no FileInfoObject.
            Uri = uri;
            Directory = directory;
            _filePattern = filePattern;
            NumberOfCountableEntries = 1;
        }

        public FileInfo FileInfoObject { get; private set; }

        public Uri Uri { get; private set; }

        public DirectoryState Directory { get; private set; }

        public bool IsUriState
        {
            get { return Uri != null; }
        }

        /// <summary>
        /// The full path in lower case, as the backup lists hold it.
        /// </summary>
        public string FileName
        {
            get { return GetName().ToLowerInvariant(); }
        }

        public CFilePattern FilePattern
        {
            get { return _filePattern; }
        }

        public override CPattern Pattern
        {
            get { return _filePattern; }
        }

        public bool IsFileContentPatternExisting { get; set; }

        public long FileContentSize { get; set; }

        public long NumberOfCountableEntries { get; set; }

        public override long Size
        {
            get { return _size; }
        }

        public override string GetName()
        {
            return IsUriState ? Uri.ToString() : FileInfoObject.FullName;
        }

        public override string GetSimpleName()
        {
            return IsUriState ? Uri.ToString() : FileInfoObject.Name;
        }

        public override bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            // Decided by the pattern alone, so every file of one pattern shares the result.
            return _filePattern.IsBlacklisted(ignoredPatternIds);
        }

        /// <summary>
        /// Deletes the file; a file that cannot be deleted now is queued for deletion at the next
        /// reboot and counts as not deleted.
        /// </summary>
        public override bool Delete()
        {
            if (DeletePrevented)
            {
                throw new DeletePreventedException("Deleting the file " + GetName() + " is prevented.");
            }
            if (IsUriState)
            {
                return false;
            }
            var path = FileInfoObject.FullName;
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                // Only these two errors fall back to FileCleaner; any other exception propagates
                // to the caller.
                if (!(ex is IOException) && !(ex is UnauthorizedAccessException))
                {
                    throw;
                }
                FileCleaner.CleanFiles(new List<string> { path });
            }
            // File.Delete does not throw for a missing file, and the result is checked again after
            // the fallback, so any file now absent returns true.
            return !File.Exists(path);
        }

        public override bool DeleteWithShredder(global::Shredder.Shredder.DeleteMethods deleteMethod, object syncLockForFileShredder)
        {
            if (DeletePrevented)
            {
                throw new DeletePreventedException("Deleting the file " + GetName() + " is prevented.");
            }
            if (IsUriState)
            {
                // URI entries are never shredded; Delete returns false for them.
                return Delete();
            }
            // The lock object is only passed on; this class never locks on it.
            return FileShredder.DeleteSingleFile(FileInfoObject.FullName, syncLockForFileShredder, deleteMethod);
        }
    }
}
