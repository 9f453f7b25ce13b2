using System.Collections.Generic;
using ChuckCore.CModel.Enums;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Patterns;
using ChuckCore.Patterns;

namespace ChuckCore.Model
{
    /// <summary>
    /// A drive that matched a disk pattern. The drive letter is lower case.
    /// </summary>
    public class DiskState : AbstractState
    {
        private readonly CDiskPattern _diskPattern;

        public DiskState(char driveLetter, List<DeviceTypes> deviceTypes, ThreeStateBoolean writable, CDiskPattern diskPattern)
        {
            // Stored as given; the lower-case form is the caller's duty, nothing here converts it.
            DriveLetter = driveLetter;
            // Kept by reference, not copied.
            DeviceTypes = deviceTypes;
            Writable = writable;
            _diskPattern = diskPattern;
        }

        public char DriveLetter { get; private set; }

        public List<DeviceTypes> DeviceTypes { get; private set; }

        public ThreeStateBoolean Writable { get; private set; }

        public CDiskPattern DiskPattern
        {
            get { return _diskPattern; }
        }

        public override CPattern Pattern
        {
            get { return _diskPattern; }
        }

        public override string GetSimpleName()
        {
            // For example 'c' gives "c:", the same prefix DirectoryState.GetName builds.
            return DriveLetter + ":";
        }
    }
}
