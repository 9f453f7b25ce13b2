using System;
using System.Collections.Generic;
using AbDriveScan.EventArgs;
using ChuckCore.Model;

namespace ChuckCore.Helpers
{
    /// <summary>
    /// Interface for the drive scanner.
    /// </summary>
    internal interface IDriveScanner : IDisposable
    {

        event EventHandler<System.EventArgs> ScanStarted;
        event EventHandler<System.EventArgs> ScanFinished;
        event Action<CreatingDatabaseEventArgs> NumberOfFilesScannedChanged;

        /// <summary>
        /// Scans the given drives.
        /// </summary>
        /// <param name="diskStates"></param>
        void ScanDrives(List<DiskState> diskStates);

        /// <summary>
        /// Discards all scanned information and frees memory.
        /// </summary>
        void DiscardResults();
        
        /// <summary>
        /// Gets all files including their paths from the scanned disk.
        /// </summary>
        /// <param name="driveLetter">drive letter of the drive to be searched</param>
        /// <param name="repalcedDirectoryRegex">regex for directories to be searched</param>
        /// <param name="replacedFileRegex">regex for files to be searched</param>
        /// <returns></returns>
        IEnumerable<string> GetAllFilesInDirectory(char driveLetter, string repalcedDirectoryRegex, string replacedFileRegex);


        /// <summary>
        /// Returns the scanned directories on the given drive that match the search string.
        /// </summary>
        IEnumerable<string> GetScannedDirectories(char driveLetter, string replacedSearchString);


        /// <summary>
        /// Aborts the scanning process.
        /// </summary>
        void Abort();


    }
}
