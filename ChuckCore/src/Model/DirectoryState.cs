using System;
using System.IO;
using System.Linq;
using ChuckCore.ErrorHandling;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Model
{
    /// <summary>
    /// A directory on a disk, held as the path without the drive ("\dir"), or the directory of a
    /// URL history entry (URI form).
    /// </summary>
    public class DirectoryState : DiskDataState
    {
        private readonly CDirectoryPattern _directoryPattern;
        private readonly Uri _uri;

        public DirectoryState(DiskState disk, string pathWithoutDrive, CDirectoryPattern directoryPattern)
            : base(disk, false)
        {
            Path = pathWithoutDrive;
            _directoryPattern = directoryPattern;
        }

        public DirectoryState(DiskState disk, Uri uri, CDirectoryPattern directoryPattern)
            : base(disk, false)
        {
            _uri = uri;
            Path = uri.ToString();
            _directoryPattern = directoryPattern;
        }

        public string Path { get; private set; }

        public bool IsUriState
        {
            get { return _uri != null; }
        }

        public CDirectoryPattern DirectoryPattern
        {
            get { return _directoryPattern; }
        }

        public override CPattern Pattern
        {
            get { return _directoryPattern; }
        }

        public override long Size
        {
            get { return 0; }
        }

        /// <summary>
        /// The full path, e.g. "c:\dir".
        /// </summary>
        public override string GetName()
        {
            return IsUriState ? Path : Disk.DriveLetter + ":" + Path;
        }

        public override string GetSimpleName()
        {
            return Path.TrimEnd('\\').Split('\\').Last();
        }

        /// <summary>
        /// Removes the directory when it is empty; the files in it are deleted before.
        /// </summary>
        public override bool Delete()
        {
            if (DeletePrevented)
            {
                throw new DeletePreventedException("Deleting the directory " + GetName() + " is prevented.");
            }
            if (IsUriState)
            {
                return false;
            }
            var fullPath = GetName();
            try
            {
                if (Directory.Exists(fullPath))
                {
                    Directory.Delete(fullPath, false);
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            return !Directory.Exists(fullPath);
        }

        public override bool DeleteWithShredder(global::Shredder.Shredder.DeleteMethods deleteMethod, object syncLockForFileShredder)
        {
            return Delete();
        }

        /// <summary>
        /// Longest full path first, so subdirectories come before their parents.
        /// </summary>
        public static DirectoryState[] GetListSortedByPathLength(DirectoryState[] directoryStates)
        {
            return directoryStates.OrderByDescending(state => state.GetName().Length).ToArray();
        }
    }
}
