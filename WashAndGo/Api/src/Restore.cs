using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Ionic.Zip;
using Microsoft.Win32;

namespace WashAndGo.Api
{
    /// <summary>
    /// Writes the registry values of a backup archive back, then puts its files back, either where
    /// they were or below RestorePath.
    /// Start may be called again after a cancel or a wrong password.
    /// </summary>
    public class Restore : ProgressItemCancelable
    {
        /// <summary>
        /// Password of archives saved without a user password, as the engine's backup uses it.
        /// </summary>
        internal const string DEFAULT_PASSWORD = "BACKUP_ARCHIVE_PASSWD";

        private readonly CleanProtocol _protocol;
        private bool _cancel;

        internal Restore(CleanProtocol protocol)
        {
            _protocol = protocol;
        }

        public event EventHandler Started;
        public event EventHandler StatusChanged;
        public event EventHandler Finished;
        public event EventHandler BadPassword;
        public event Action<object, Exception> ExceptionHandler;

        public string UserDefinedPassword { get; set; }

        /// <summary>
        /// Folder to restore into; null restores every file to its original place.
        /// </summary>
        public Uri RestorePath { get; set; }

        public bool IsBadPasswordOrException { get; private set; }
        public bool Canceled { get; private set; }
        public int FileCount { get; private set; }
        public int FileOffset { get; private set; }

        public bool RegistryDone { get; private set; }

        public void Start()
        {
            _cancel = false;
            Canceled = false;
            IsBadPasswordOrException = false;
            RegistryDone = false;
            FileCount = 0;
            FileOffset = 0;
            SetRunning(true);
            var thread = new Thread(Run) { IsBackground = true, Name = "Restore" };
            thread.Start();
        }

        public override void Cancel()
        {
            _cancel = true;
        }

        private void Run()
        {
            Raise(Started);
            try
            {
                string password = string.IsNullOrEmpty(UserDefinedPassword) ? DEFAULT_PASSWORD : UserDefinedPassword;
                using (var zip = ZipFile.Read(_protocol.BackupFilePath))
                {
                    var registry = zip[Backup.REGISTRY_ENTRY];
                    var entries = zip.Entries.Where(entry => !entry.IsDirectory && entry != registry).ToList();
                    FileCount = entries.Count;
                    if (registry != null)
                    {
                        using (var reader = registry.OpenReader(password))
                        {
                            foreach (var value in (List<Backup.RegistryValue>)new XmlSerializer(typeof(List<Backup.RegistryValue>)).Deserialize(reader))
                            {
                                Registry.SetValue(value.Key, value.Name, value.Data, value.Kind);
                            }
                        }
                    }
                    RegistryDone = true;
                    Raise(StatusChanged);
                    foreach (var entry in entries)
                    {
                        if (_cancel)
                        {
                            Canceled = true;
                            break;
                        }
                        string target = GetTargetPath(entry.FileName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // The entry is read completely before the target is opened, so a wrong
                        // password leaves the target as it was.
                        using (var content = new MemoryStream())
                        {
                            using (var reader = entry.OpenReader(password))
                            {
                                reader.CopyTo(content);
                            }
                            File.WriteAllBytes(target, content.ToArray());
                        }
                        FileOffset++;
                        Raise(StatusChanged);
                    }
                }
            }
            catch (BadPasswordException)
            {
                IsBadPasswordOrException = true;
                Raise(BadPassword);
            }
            catch (Exception ex)
            {
                IsBadPasswordOrException = true;
                var handler = ExceptionHandler;
                if (handler != null)
                {
                    handler(this, ex);
                }
            }
            finally
            {
                SetRunning(false);
                Raise(Finished);
            }
        }

        /// <summary>
        /// The archive keeps each file under its folder without the drive colon, e.g.
        /// "c/users/a/file.txt" for c:\users\a\file.txt, or "tmp/a/file.txt" for /tmp/a/file.txt.
        /// </summary>
        private string GetTargetPath(string entryName)
        {
            string[] parts = entryName.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (RestorePath != null)
            {
                return Path.Combine(RestorePath.LocalPath, Path.Combine(parts));
            }
            string root = Path.DirectorySeparatorChar.ToString();
            if (Path.DirectorySeparatorChar == '\\' && parts[0].Length == 1)
            {
                root = parts[0] + ":" + Path.DirectorySeparatorChar;
                parts = parts.Skip(1).ToArray();
            }
            return Path.Combine(root, Path.Combine(parts));
        }
    }
}
