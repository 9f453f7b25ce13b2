/*
 * Describes a disk pattern by its drive names, device types and a three-state writable flag, plus
 * an optional category.
 */
using System.Collections.Generic;
using ChuckCore.CModel.Enums;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Patterns
{
    public class CDiskPattern : CPattern
    {
        private List<DiskName> _diskNames = new List<DiskName>();

        public List<DiskName> DiskNames
        {
            get { return _diskNames; }
            set { _diskNames = value; }
        }

        private List<DeviceType> _deviceTypes = new List<DeviceType>();

        public List<DeviceType> DeviceTypes
        {
            get { return _deviceTypes; }
            set { _deviceTypes = value; }
        }

        /// <summary>
        /// Neither constructor sets this field.
        /// </summary>
        public CCategoryPattern Category;

        /// <summary>
        /// Starts as UNDEFINED, so the parameterless constructor yields empty name and type lists
        /// with writability left open.
        /// </summary>
        private ThreeStateBoolean _writable = ThreeStateBoolean.UNDEFINED;

        public ThreeStateBoolean Writable
        {
            get { return _writable; }
            set { _writable = value; }
        }

        /// <summary>
        /// Stores the given lists as they are in place of the empty defaults; a null argument
        /// leaves its list null.
        /// </summary>
        public CDiskPattern(string patternName, List<DiskName> diskNames, List<DeviceType> deviceTypes, ThreeStateBoolean writable)
            : base(patternName, PatternType.DISK)
        {
            _diskNames = diskNames;
            _deviceTypes = deviceTypes;
            _writable = writable;
        }

        public CDiskPattern()
            : base(PatternType.DISK)
        {
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Leaves this pattern unchanged, including Category.
        /// </summary>
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
        }
    }
}
