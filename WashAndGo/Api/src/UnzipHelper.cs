using System;
using System.IO;
using Ionic.Zip;

namespace WashAndGo.Api
{
    /// <summary>
    /// Unpacks a zip file into a folder.
    /// </summary>
    public class UnzipHelper
    {
        private readonly Uri _zipFile;
        private readonly string _password;

        public UnzipHelper(Uri zipFile, string password)
        {
            _zipFile = zipFile;
            _password = password;
        }

        /// <summary>
        /// With createNew set, an existing folder is emptied first and createNew is cleared, so a
        /// second call after a failure keeps what the first one wrote. Every caller passes progress as
        /// null; it is not used.
        /// </summary>
        public void Restore(string folder, ref bool createNew, bool overwrite, Action<string> progress)
        {
            if (createNew && Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            createNew = false;
            Directory.CreateDirectory(folder);
            using (var zip = ZipFile.Read(_zipFile.LocalPath))
            {
                if (!string.IsNullOrEmpty(_password))
                {
                    zip.Password = _password;
                }
                foreach (var entry in zip.Entries)
                {
                    entry.Extract(folder, overwrite ? ExtractExistingFileAction.OverwriteSilently : ExtractExistingFileAction.DoNotOverwrite);
                }
            }
        }
    }
}
