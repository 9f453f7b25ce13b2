using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChuckCore.CModel.Enums;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Patterns;

namespace ChuckCore.Perform.StateFactories {
    /// <summary>
    /// Builds one DiskState per drive that passes the name, device type and writability filters and
    /// is a fixed local disk or drive C.
    /// </summary>
    internal class DiskStateFactory : StateFactory<CDiskPattern, DiskState> {
        public DiskStateFactory(CDiskPattern pattern) : base(pattern) {
        }

        internal override void ExecuteScanForPattern() {
            InvokeScanStarted();
            var matchingDiskNames = GetMatchingDiskNames();
            // With no matching names the scan finishes at once; otherwise it finishes after the
            // disk states are added.
            if (matchingDiskNames.Count == 0) {
                InvokeScanFinished();
                return;
            }
            var driveToDeviceTypeMapping = new Dictionary<char, List<DeviceTypes>>();
            // Both mapping dictionaries are filled as a side effect and are later indexed by drive
            // letter, so only letters returned here can reach the DiskState constructor.
            var matchingDeviceTypes = GetMatchingDeviceTypes(matchingDiskNames, driveToDeviceTypeMapping);
            var driveToWritableMapping = new Dictionary<char, ThreeStateBoolean>();
            var matchingWriteableDrives = GetMatchingWritableDrives(matchingDeviceTypes, driveToWritableMapping);
            var allDrives = DriveInfo.GetDrives();
            var realDrives = new List<char>();
            foreach (var currentDrive in allDrives) {
                var name = currentDrive.Name;
                if (string.IsNullOrEmpty(name)) continue;
                // Lower-cased so it compares with the lower-case letters built in
                // GetMatchingDiskNames.
                var currentDriveLetter = name.ToLower()[0];
                // CD, network and removable drives are left out, except drive C, which is always
                // kept whatever its type.
                if (currentDriveLetter != 'c' && (currentDrive.DriveType == DriveType.CDRom || currentDrive.DriveType == DriveType.Network || currentDrive.DriveType == DriveType.Removable))
                    continue;
                realDrives.Add(currentDriveLetter);
            }
            foreach (var currentDriveLetter in matchingWriteableDrives) {
                // A letter can pass the pattern filters yet be left out here, e.g. a removable D:
                // drive.
                if (!realDrives.Contains(currentDriveLetter)) continue;
                var diskState = new DiskState(currentDriveLetter, driveToDeviceTypeMapping[currentDriveLetter], driveToWritableMapping[currentDriveLetter], Pattern);
                AddState(diskState, true);
            }
            InvokeScanFinished();
        }

        /// <summary>
        /// A drive matches when its probe result equals Pattern.Writable, or always when
        /// Pattern.Writable is UNDEFINED; duplicates are added once.
        /// </summary>
        private List<char> GetMatchingWritableDrives(IEnumerable<char> drivesToCheck, Dictionary<char, ThreeStateBoolean> driveToWritableMapping) {
            var matchingDrives = new List<char>();
            foreach (var currentDrive in drivesToCheck) {
                var driveIsWritable = CheckDriveIsWritable(currentDrive);
                // The first probe result for a letter is kept, so a repeated letter cannot
                // overwrite it.
                if (!driveToWritableMapping.ContainsKey(currentDrive)) driveToWritableMapping.Add(currentDrive, driveIsWritable);
                if (driveIsWritable == Pattern.Writable) {
                    if (!matchingDrives.Contains(currentDrive)) matchingDrives.Add(currentDrive);
                } else if (Pattern.Writable == ThreeStateBoolean.UNDEFINED && !matchingDrives.Contains(currentDrive)) matchingDrives.Add(currentDrive);
            }
            return matchingDrives;
        }

        /// <summary>
        /// Tests writability by creating, writing and deleting a file in the drive root; any
        /// exception, including access denied or a drive not ready, gives FALSE, so this never
        /// returns UNDEFINED.
        /// </summary>
        private ThreeStateBoolean CheckDriveIsWritable(char driveLetter) {
            // Seeded by the current second, so calls within the same second give the same file
            // name.
            Random r = new Random(DateTime.Now.Second);
            string testFilePath = driveLetter + ":\\" + r.Next() + ".tst";

            try {
                // Removes a leftover file with the same name so File.Create starts empty.
                if (File.Exists(testFilePath))
                    File.Delete(testFilePath);

                using (var fs = File.Create(testFilePath))
                using (var sw = new StreamWriter(fs)) {
                    sw.WriteLine("this is a test");
                }

                if (File.Exists(testFilePath))
                    File.Delete(testFilePath);

                return ThreeStateBoolean.TRUE;
            } catch {
                return ThreeStateBoolean.FALSE;
            }
        }

        /// <summary>
        /// Only a DeviceTypes entry of UNDEFINED lets drives through, each tagged with UNDEFINED; a
        /// pattern with no such entry yields an empty list and no disk states.
        /// </summary>
        private List<char> GetMatchingDeviceTypes(IEnumerable<char> drivesToBeChecked, Dictionary<char, List<DeviceTypes>> driveToDeviceTypeMapping) {
            var matchingDrives = new List<char>();
            foreach (var deviceType in Pattern.DeviceTypes) {
                var device = deviceType.Device;
                if (device != DeviceTypes.UNDEFINED) continue;
                foreach (var currentDrive in drivesToBeChecked) {
                    // Reuses the list already stored for the drive so the UNDEFINED tag is not
                    // added twice.
                    var deviceTypes = driveToDeviceTypeMapping.ContainsKey(currentDrive) ? driveToDeviceTypeMapping[currentDrive] : new List<DeviceTypes>();
                    if (!deviceTypes.Contains(DeviceTypes.UNDEFINED))
                        deviceTypes.Add(DeviceTypes.UNDEFINED);
                    if (!driveToDeviceTypeMapping.ContainsKey(currentDrive)) 
                        driveToDeviceTypeMapping.Add(currentDrive, deviceTypes);
                    if (!matchingDrives.Contains(currentDrive))
                        matchingDrives.Add(currentDrive);
                }
            }
            return matchingDrives;
        }

        /// <summary>
        /// Returns lower-case letters of the logical drives that match the pattern's disk names, in
        /// order of first match.
        /// </summary>
        private List<char> GetMatchingDiskNames() {
            var matchingDrives = new List<char>();
            //Get drive names from environment 
            var allDrives = Environment.GetLogicalDrives();
            //Get system drive from the system folder
            var systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // The first character of the System folder path, e.g. "C:\Windows\system32" gives 'c'.
            var systemDriveLetter = systemDrive.ToLowerInvariant()[0];

            foreach (var diskName in Pattern.DiskNames) {
                var diskNameType = diskName.DiskNameType;
                switch (diskNameType) {
                    case DiskNameType.ALL_DISKS:
                        // ALL_DISKS returns at once with every drive and ignores later disk names,
                        // so letters added by earlier entries may appear twice.
                        matchingDrives.AddRange(allDrives.Where(drive => !string.IsNullOrEmpty(drive)).Select(drive => drive.ToLowerInvariant()[0]));
                        return matchingDrives;
                    case DiskNameType.LETTER:
                        foreach (var drive in allDrives) {
                            if (string.IsNullOrEmpty(drive)) {
                                continue;
                            };
                            var driveLetter = drive.ToLowerInvariant()[0];
                            // Assumes diskName.DriveLetter is lower case; an upper-case letter
                            // never matches.
                            if (!driveLetter.Equals(diskName.DriveLetter))
                                continue;
                            if (!matchingDrives.Contains(driveLetter))
                                matchingDrives.Add(driveLetter);
                        }
                        break;
                    case DiskNameType.SYSTEM_DRIVE :
                        if (!matchingDrives.Contains(systemDriveLetter))
                            matchingDrives.Add(systemDriveLetter);
                        break;
                }
            }
            return matchingDrives;

        }
    }
}
