using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AbDriveScan.EventArgs;
using AbLogger;
using ChuckCore.Model;
using ChuckCore.Perform.Sqlite;
using zNTFS;

namespace ChuckCore.Helpers
{
    /// <summary>
    /// Scans drives into a list of their files: NTFS volumes through the zNTFS reader, other volumes
    /// through FileFinder. The list is kept in an SQLite database (a temporary file, or in memory)
    /// or, without SQLite, in a plain list. Directory and file patterns are matched against it as
    /// FileFinder matches them: '*' is the wildcard, and a folder part ending in '*' takes in the
    /// whole subtree below it.
    /// </summary>
    internal class DriveScannerWrapper : IDriveScanner
    {
        /// <summary>
        /// 60 * 60 * 1000 = 3,600,000 ms, so FileFinder gets one hour per non-NTFS drive.
        /// </summary>
        private const long FILE_FINDER_TIMEOUT_MS = 60 * 60 * 1000;
        private readonly ErrorHandler _log;
        private readonly bool _useMemoryDb;
        private readonly bool _useSqliteDb;
        private readonly Dictionary<char, List<string>> _filesByDrive = new Dictionary<char, List<string>>();
        private readonly object _syncLock = new object();
        private SqLiteHelper _sqLiteHelper;
        private SQLiteConnection _connection;
        private string _databaseFile;
        /// <summary>
        /// Checked only between drives, so a drive already being read is finished and stored.
        /// </summary>
        private bool _abort;

        public event EventHandler<System.EventArgs> ScanStarted;
        public event EventHandler<System.EventArgs> ScanFinished;
        public event Action<CreatingDatabaseEventArgs> NumberOfFilesScannedChanged;

        public DriveScannerWrapper(ErrorHandler log, bool useMemoryDb, bool useSqliteDb)
        {
            _log = log;
            _useMemoryDb = useMemoryDb;
            _useSqliteDb = useSqliteDb;
        }

        public void ScanDrives(List<DiskState> diskStates)
        {
            // Cleared at the start so an Abort from an earlier scan does not end this one.
            _abort = false;
            ScanStarted?.Invoke(this, System.EventArgs.Empty);
            try
            {
                long filesScanned = 0;
                // Several disk states on one drive letter lead to a single scan of that drive.
                foreach (var driveLetter in diskStates.Select(disk => disk.DriveLetter).Distinct())
                {
                    if (_abort)
                    {
                        break;
                    }
                    try
                    {
                        // If reading fails, StoreFiles is skipped and the drive keeps the files
                        // stored by an earlier scan.
                        var files = ReadDrive(GetRoot(driveLetter));
                        StoreFiles(driveLetter, files);
                        filesScanned += files.Count;
                    }
                    catch (Exception ex)
                    {
                        _log.LogException("Error while scanning drive " + driveLetter + ": ", ex);
                    }
                    // Raised for failed drives too, carrying the running total across all drives
                    // so far.
                    NumberOfFilesScannedChanged?.Invoke(new CreatingDatabaseEventArgs(filesScanned));
                }
            }
            finally
            {
                // In finally, so ScanFinished always follows ScanStarted, even when an exception
                // escapes.
                ScanFinished?.Invoke(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Full paths of the scanned files in the matching directories.
        /// </summary>
        public IEnumerable<string> GetAllFilesInDirectory(char driveLetter, string repalcedDirectoryRegex, string replacedFileRegex)
        {
            var directory = GetFullDirectory(driveLetter, repalcedDirectoryRegex);
            var directoryRegex = ToDirectoryRegex(directory);
            // Only '*' (any run) and '?' (one character) are wildcards; everything else is
            // literal. Example: "*.log" becomes ^.*\.log$.
            var fileRegex = new Regex("^" + Regex.Escape(replacedFileRegex).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                RegexOptions.IgnoreCase);
            // The literal prefix only narrows the candidates; the two regexes decide. Example:
            // c:\Users\*\Temp reads the files under "c:\Users\".
            return GetFiles(driveLetter, GetLiteralPrefix(directory))
                .Where(file => fileRegex.IsMatch(Path.GetFileName(file)) && directoryRegex.IsMatch(Path.GetDirectoryName(file)))
                .ToList();
        }

        /// <summary>
        /// The scanned directories (those holding files, and their parents) that match, as "c:\dir".
        /// </summary>
        public IEnumerable<string> GetScannedDirectories(char driveLetter, string replacedSearchString)
        {
            var directory = GetFullDirectory(driveLetter, replacedSearchString);
            var directoryRegex = ToDirectoryRegex(directory);
            var directories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in GetFiles(driveLetter, GetLiteralPrefix(directory)))
            {
                var parent = Path.GetDirectoryName(file);
                // HashSet.Add returns false for a folder already seen, which ends the climb, so
                // shared ancestors are walked once. The drive root is included.
                while (!string.IsNullOrEmpty(parent) && directories.Add(parent))
                {
                    parent = Path.GetDirectoryName(parent);
                }
            }
            return directories.Where(dir => directoryRegex.IsMatch(dir)).ToList();
        }

        public void DiscardResults()
        {
            lock (_syncLock)
            {
                // Nulling the connection makes the next StoreFiles create a fresh database.
                _filesByDrive.Clear();
                if (_sqLiteHelper != null)
                {
                    _sqLiteHelper.Dispose();
                    _sqLiteHelper = null;
                    _connection = null;
                }
                // Only a file database leaves a file behind; an in-memory one ends with its
                // connection.
                if (_databaseFile != null && File.Exists(_databaseFile))
                {
                    File.Delete(_databaseFile);
                }
                _databaseFile = null;
            }
        }

        public void Abort()
        {
            _abort = true;
        }

        public void Dispose()
        {
            DiscardResults();
        }

        private static string GetRoot(char driveLetter)
        {
            return driveLetter + @":\";
        }

        private static List<string> ReadDrive(string root)
        {
            // DriveFormat throws for a drive that is not ready; ScanDrives logs that and goes on
            // to the next drive.
            if (new DriveInfo(root).DriveFormat == "NTFS")
            {
                using (var device = NTFS.GetDevice(root))
                {
                    device.Load();
                    return device.Search(new string[0], new string[0], device.GetStandardExcludeStartsWith().ToArray(), new string[0])
                        .Select(file => file.Name)
                        .ToList();
                }
            }
            // Example: root "C:\" becomes "C:\*", whose last part "*" takes in every folder of the
            // drive.
            return new FileFinder(FILE_FINDER_TIMEOUT_MS).FindFiles(root + "*", "*").Select(file => file.FullName).ToList();
        }

        private void StoreFiles(char driveLetter, List<string> files)
        {
            lock (_syncLock)
            {
                if (!_useSqliteDb)
                {
                    // Replaces the drive's earlier list rather than merging with it.
                    _filesByDrive[driveLetter] = files;
                    return;
                }
                // The drive's old rows go first, so a rescan replaces them instead of doubling
                // them.
                var connection = GetConnection();
                using (var delete = new SQLiteCommand("DELETE FROM files WHERE drive = @drive", connection))
                {
                    delete.Parameters.AddWithValue("@drive", driveLetter.ToString());
                    _sqLiteHelper.ExecuteNonQuery(delete);
                }
                // All inserts share one transaction and one command; only the path value changes
                // per file.
                using (var transaction = connection.BeginTransaction())
                using (var insert = new SQLiteCommand("INSERT INTO files (drive, path) VALUES (@drive, @path)", connection, transaction))
                {
                    var drive = insert.Parameters.AddWithValue("@drive", driveLetter.ToString());
                    var path = insert.Parameters.AddWithValue("@path", "");
                    foreach (var file in files)
                    {
                        path.Value = file;
                        insert.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }

        private SQLiteConnection GetConnection()
        {
            if (_connection != null)
            {
                return _connection;
            }
            _sqLiteHelper = new SqLiteHelper();
            if (!_useMemoryDb)
            {
                // GetTempFileName creates an empty file, which SQLite then uses as the database.
                // The path is kept so DiscardResults can delete it.
                _databaseFile = Path.GetTempFileName();
            }
            // A ":memory:" database exists only as long as this connection stays open.
            _connection = _sqLiteHelper.Open(new SQLiteConnection("Data Source=" + (_useMemoryDb ? ":memory:" : _databaseFile)));
            using (var create = new SQLiteCommand("CREATE TABLE IF NOT EXISTS files (drive TEXT, path TEXT)", _connection))
            {
                _sqLiteHelper.ExecuteNonQuery(create);
            }
            return _connection;
        }

        /// <summary>
        /// The scanned files of the drive whose path starts with the prefix, ignoring case.
        /// </summary>
        private List<string> GetFiles(char driveLetter, string prefix)
        {
            lock (_syncLock)
            {
                if (!_useSqliteDb)
                {
                    List<string> files;
                    return _filesByDrive.TryGetValue(driveLetter, out files)
                        ? files.Where(file => file.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList()
                        : new List<string>();
                }
                var result = new List<string>();
                // No connection means nothing has been stored yet.
                if (_connection == null)
                {
                    return result;
                }
                using (var select = new SQLiteCommand("SELECT path FROM files WHERE drive = @drive AND path LIKE @prefix ESCAPE '!'", _connection))
                {
                    select.Parameters.AddWithValue("@drive", driveLetter.ToString());
                    // '!' escapes LIKE's own wildcards. Example: "c:\my_dir\" becomes
                    // "c:\my!_dir\%". LIKE ignores case only for ASCII letters.
                    select.Parameters.AddWithValue("@prefix", prefix.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_") + "%");
                    using (var reader = _sqLiteHelper.ExecuteReader(select))
                    {
                        while (reader != null && reader.Read())
                        {
                            result.Add(reader.GetString(0));
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// A directory given without drive ("\dir" or "dir") lies on the given drive. A ".." part,
        /// as an expanded %locallow% holds, takes away the folder before it.
        /// </summary>
        private static string GetFullDirectory(char driveLetter, string directory)
        {
            // Example: 'C' with "\Users\*" or with "Users\*" both give "C:\Users\*".
            var full = directory.Length > 1 && directory[1] == ':' ? directory : GetRoot(driveLetter) + directory.TrimStart('\\');
            var parts = new List<string>();
            foreach (var part in full.Split('\\'))
            {
                // Example: "C:\a\b\..\c" gives "C:\a\c". The drive part is never removed.
                if (part == ".." && parts.Count > 1)
                {
                    parts.RemoveAt(parts.Count - 1);
                }
                else
                {
                    parts.Add(part);
                }
            }
            return string.Join(@"\", parts);
        }

        /// <summary>
        /// The leading folders that hold no wildcard.
        /// </summary>
        private static string GetLiteralPrefix(string directory)
        {
            // Example: "C:\Users\*\Temp" gives "C:\Users\". A path without any wildcard gives all
            // of it plus a trailing backslash.
            var parts = directory.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(parts.TakeWhile(part => !part.Contains("*")).Select(part => part + @"\"));
        }

        /// <summary>
        /// FileFinder's rules as a regex: a part without '*' is a folder name, a part with '*' a
        /// pattern in which '*' is any name; a part ending in '*' also takes in its subtree, and a
        /// last part "*" the directory itself and its subtree.
        /// </summary>
        private static Regex ToDirectoryRegex(string directory)
        {
            var parts = directory.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // The first part is the drive and is matched literally.
            var pattern = new StringBuilder("^" + Regex.Escape(parts[0]));
            for (int i = 1; i < parts.Length; i++)
            {
                // Example: "C:\Users\*" gives ^C:\\Users(\\.*)?\\?$, which matches C:\Users and
                // everything below it.
                if (parts[i] == "*" && i == parts.Length - 1)
                {
                    pattern.Append(@"(\\.*)?");
                    continue;
                }
                pattern.Append(@"\\");
                // [^\\]* keeps a '*' within one folder name; only the ending '*' check below adds
                // the subtree.
                pattern.Append(parts[i].Contains("*") ? parts[i].Replace("*", @"[^\\]*") : Regex.Escape(parts[i]));
                if (parts[i].EndsWith("*"))
                {
                    pattern.Append(@"(\\.*)?");
                }
            }
            // The optional trailing backslash lets both "c:" and "c:\" match a pattern made from
            // the drive alone.
            pattern.Append(@"\\?$");
            return new Regex(pattern.ToString(), RegexOptions.IgnoreCase);
        }
    }
}
