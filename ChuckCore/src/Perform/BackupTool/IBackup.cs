using System;
using System.Collections.Generic;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using SevenZip;

namespace ChuckCore.Perform.BackupTool
{
	/// <summary>
	/// Backup interface
	/// </summary>
	public interface IBackup
	{
	    event EventHandler<FileNameEventArgs> FileCompressionStarted;
	    event EventHandler<ProgressEventArgs> Compressing;
	    event EventHandler<EventArgs> CompressionFinished;

	    /// <summary>
		/// Adds a list with files that are to be backed up.
		/// </summary>
		List<FileState> FilesToBeSaved { get; set; }

		/// <summary>
		/// Adds a category that is to be backed up
		/// </summary>
		CGroup BackupGroup { get; set; }

        /// <summary>
		/// Returns the list of files that are saved to the backup.
		/// 
		/// This function must be called after RunBackup has finished
		/// </summary>
		/// <returns>The lsit of filenames that have been succcessfully saved.</returns>
		List<string> GetListOfFilesToBeSaved();

		/// <summary>
		/// Returns a list of files that failed
		/// </summary>
		/// <returns></returns>
		List<string> GetListOfFailedFiles();

		/// <summary>
		/// Password for the 7z-Backup
		/// </summary>
		string UserDefinedPassword { get; set; }

		/// <summary>
		/// Adds a file to the backup task list
		/// </summary>
		/// <param name="file">file that is to be added</param>
		void AddBackupTask(System.IO.FileInfo file);

		/// <summary>
		/// Executes the background process.
		/// </summary>
		/// <param name="maxFileSizeInByte"></param>
		void RunBackup(long maxFileSizeInByte);	
	
		/// <summary>
        /// Add a file to the compressed file, as originalFile.
		/// </summary>
		/// <param name="file">The file to be added</param>
		/// <param name="backupFile">The archive path for the file</param>
        /// <param name="addFileToRootDirectoryInZipFile">Flag whether the file is added to the root directory of the archive</param>
		void AddFile(Uri file, Uri backupFile, bool addFileToRootDirectoryInZipFile = false);

		/// <summary>
		/// Aborts the backup process whenever it is running
		/// </summary>
		void Abort();
    }
}
