/*
 * Describes a directory pattern that is tied to disk patterns and to one category. XmlSerializer
 * ignores the object references to disks and category, so each setter also records the Ids
 * (DiskPatternIds, CategoryId) that are serialized instead. Filtering and the key-or-file check
 * are answered by the category alone.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ChuckCore.Collections;
using ChuckCore.Helpers;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;
using ChuckCore.Patterns;

namespace ChuckCore.Model.Patterns
{
    public class CDirectoryPattern : CPattern
    {
        public List<string> DirectoryRegexes;

        private List<CDiskPattern> _disks = new List<CDiskPattern>();

        [XmlIgnore]
        public List<CDiskPattern> Disks
        {
            get {  return _disks;  }
            // Rebuilds DiskPatternIds from the new list, dropping duplicate Ids; value must not be
            // null.
            set
            {
                DiskPatternIds.Clear();

                foreach (var disk in value)
                {
                    if (!DiskPatternIds.Contains(disk.Id))
                    {
                        DiskPatternIds.Add(disk.Id);
                    }
                }

                _disks = value;
            }
        }

        /// <summary>
        /// Read from the category on every access; it is null when there is no category.
        /// </summary>
        public string ImageName
        {
            get { return GetImageName(); }
        }

        private CCategoryPattern _category;

        [XmlIgnore]
        public CCategoryPattern Category
        {
            get
            {
                return _category;
            }
            set
            {
                _category = value;
                // long.MinValue records that no category is set.
                CategoryId = value == null ? long.MinValue : value.Id;
            }
        }

        /// <summary>
        /// Serialized in place of Category; setting it by hand does not change Category.
        /// </summary>
        public long CategoryId { get; set; }

        public List<long> DiskPatternIds
        {
            get { return _diskPatternIds; }
            set { _diskPatternIds = value;}
        }

        private List<long> _diskPatternIds = new List<long>();

        public CDirectoryPattern(string patternName, List<CDiskPattern> disks, List<string> directoryRegexeses, CCategoryPattern parentCategory)
            : base(patternName, PatternType.DIRECTORY)
        {
            Disks = disks;
            DirectoryRegexes = directoryRegexeses;
            Category = parentCategory;
        }

        public CDirectoryPattern()
            : base(PatternType.DIRECTORY)
        {
        }

        /// <summary>
        /// Prefixes the chain of category names with the outermost first: Name "Logs" under
        /// category "Sys", which is under "Root", gives "Root -&gt; Sys -&gt; Logs".
        /// </summary>
        public override string ToString()
        {
            var outputstring = Name;
            for (var category = Category; category != null; category = category.ParentCategory)
            {
                outputstring = category.Name + " -> " + outputstring;
            }
            return outputstring;
        }

        /// <summary>
        /// The category is cleared only when it is the same instance; the disk list is reassigned
        /// after the removal so that the setter rebuilds DiskPatternIds.
        /// </summary>
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var categoryPattern = patternToBeRemoved as CCategoryPattern;
            if (categoryPattern != null)
            {
                if (_category != null)
                {
                    if (categoryPattern == _category)
                    {
                        Category = null;
                    }
                }
            }
            var diskPattern = patternToBeRemoved as CDiskPattern;
            if (diskPattern != null)
            {
                var disks = Disks;
                disks.Remove(diskPattern);
                Disks = disks;
            }
        }

        private string GetImageName()
        {
            if (_category == null)
            {
                return null;
            }
            return _category.ImageName;
        }

        /// <summary>
        /// Consults only the category's own Id, not this pattern's Id or the category's ancestors;
        /// with no category the pattern is not blacklisted.
        /// </summary>
        public bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            if (ignoredPatternIds == null)
            {
                return false;
            }
            if (ignoredPatternIds.Count == 0)
            {
                return false;
            }
            return Category != null && Category.IsBlacklisted(ignoredPatternIds);
        }

        /// <summary>
        /// With a filter set, a pattern that has no category is excluded.
        /// </summary>
        public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
        {
            if (onlySearchThesePatterns == null)
            {
                return true;
            }

            return Category != null && Category.IsWhitelisted(onlySearchThesePatterns);
        }

        /// <summary>
        /// Without a category the condition counts as met.
        /// </summary>
        public bool IsNeededKeyOrFileStringExisting()
        {
            return Category == null || Category.IsNeededKeyOrFileStringExisting();
        }
    }
}
