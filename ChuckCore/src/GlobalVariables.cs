using System;
using System.IO;

namespace ChuckCore
{
    /// <summary>
    /// Process-wide settings of the engine.
    /// </summary>
    public static class GlobalVariables
    {
        private static string _backupsDefaultDirectory;

        public static string ApplicationName { get; set; }

        /// <summary>
        /// Where backups go when no destination is given; unless set, a "Backups" folder in the
        /// application's local application data folder.
        /// </summary>
        public static string BackupsDefaultDirectory
        {
            get
            {
                return _backupsDefaultDirectory ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    string.IsNullOrEmpty(ApplicationName) ? "ChuckCore" : ApplicationName, "Backups");
            }
            set { _backupsDefaultDirectory = value; }
        }
    }
}
