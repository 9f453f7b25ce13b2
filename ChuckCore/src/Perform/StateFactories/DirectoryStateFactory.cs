using System.Collections.Generic;
using System.Linq;
using ChuckCore.Helpers;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories
{
    class DirectoryStateFactory : StateFactory<CDirectoryPattern,DirectoryState>
    {
        private readonly List<DiskState> _diskStates;
		private readonly bool _rescanDrives;
    	private readonly IDriveScanner _driveScanner;

        /// <summary>
        /// Leaves the disk states and scanner null, so ExecuteScanForPattern would throw on this
        /// instance.
        /// </summary>
        public DirectoryStateFactory(CDirectoryPattern pattern):base(pattern)
        {
           
        }

		public DirectoryStateFactory(CDirectoryPattern pattern, List<DiskState> diskStates, bool rescanDrives, IDriveScanner driveScanner)
			: base(pattern)
		{
			_diskStates = diskStates;
			_rescanDrives = rescanDrives;
    		_driveScanner = driveScanner;
		}

        internal override void ExecuteScanForPattern()
        {
            InvokeScanStarted();

			// A rescan refreshes the drive scanner's data first; otherwise earlier scan results
			// are matched.
			if (_rescanDrives)
				ScanDrives();

       		ScanResultsForPattern();

			InvokeScanFinished();
        }

		private void ScanResultsForPattern()
		{

			//drives to match in order to scan
			var driveLetters = new List<char>();
			// Collects each drive letter once, for disks that belong to this pattern.
			foreach (var cDiskPattern in Pattern.Disks)
			{
				foreach (var diskState in _diskStates)
				{
					if (diskState.DiskPattern == cDiskPattern && !driveLetters.Contains(diskState.DriveLetter))
						driveLetters.Add(diskState.DriveLetter);
				}
			}

			//finalList
			var finalList = new List<string>();

			foreach (string pattern in Pattern.DirectoryRegexes)
			{
				if (string.IsNullOrEmpty(pattern))
					continue;

				var paths = FilePathHelper.ReplacePathPlaceholders(pattern);

				foreach (var path in paths)
				{
					foreach (var driveLetter in driveLetters)
					{
						// Results can repeat across patterns and placeholder expansions;
						// duplicates each become a separate state.
						finalList.AddRange(_driveScanner.GetScannedDirectories(driveLetter, path));
					}
				}
			}

			//generate states for them
			foreach (var directoryPath in finalList)
			{
				// Expects paths like "C:\dir": the letter is lowercased to match DiskState letters
				// and the first two characters are dropped, so "C:\Temp" gives 'c' and "\Temp".
				var driveLetter = directoryPath[0];
				driveLetter = char.ToLowerInvariant(driveLetter);
				var path = directoryPath.Substring(2);

				CreateNewState(driveLetter, path);
			}
		}

        private void CreateNewState(char driveLetter, string path)
        {
			var disk = _diskStates.Where(state => state.DriveLetter.Equals(driveLetter)).FirstOrDefault();

			// Paths on drives with no known disk state are skipped without notice.
			if (disk == null)
				return;

            var state = new DirectoryState(disk, path, Pattern);
            AddState(state,true);
        }

        private void ScanDrives()
        {		
			_driveScanner.ScanDrives(_diskStates);
        }

    

	

	}
}
