/*
 * Identifies a disk either by one drive letter or by a DiskNameType category, such as the system
 * drive or all disks. A space character marks that no letter is set, and the parameterless form
 * means all disks.
 */
using ChuckCore.Helpers;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Model.Datatypes
{
    public class DiskName
    {
        /// <summary>
        /// Compared in ToString: any letter other than a space gets printed.
        /// </summary>
        private const char NO_DRIVE_LETTER = ' ';

        public DiskNameType DiskNameType { get; set; }

        public char DriveLetter { get; set; }

        public static DiskNameType[] AllDiskNameTypes = new[] {DiskNameType.LETTER, DiskNameType.SYSTEM_DRIVE,DiskNameType.ALL_DISKS };

        public DiskName(DiskNameType type)
        {
            DriveLetter = NO_DRIVE_LETTER;
            this.DiskNameType = type;
        }

        public DiskName(char driveLetter)
        {
            DriveLetter = driveLetter;
            this.DiskNameType = DiskNameType.LETTER;
        }
        
        public DiskName()
        {
            DriveLetter = NO_DRIVE_LETTER;
            this.DiskNameType = DiskNameType.ALL_DISKS;
        }
        
        public override string ToString()
        {
            var returnValue = this.DiskNameType.ToString();
            // Appends the letter only when one was set, so new DiskName('C') prints "LETTER (C)"
            // and new DiskName() prints "ALL_DISKS".
            if (DriveLetter != NO_DRIVE_LETTER)
            {
                returnValue += " (" + DriveLetter + ")";
            }
            return returnValue;
        }
    }
}
