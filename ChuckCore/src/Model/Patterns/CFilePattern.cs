/*
 * Describes file-name regexes that apply inside a set of directory patterns. As with directories,
 * the object list is XmlIgnore'd and a parallel ParentDirectoryIds list holds the Ids. The setter,
 * AddParentDir and RemoveReferences keep the two lists in step. Filtering passes when any parent
 * directory passes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Model.Patterns
{
    public class CFilePattern : CPattern
    {
        public long MinAgeInTicks { get; set; }
        public bool DeletePrevented { get; set; }

        public List<string> FileRegexes = new List<string>();

        private List<CDirectoryPattern> _directories = new List<CDirectoryPattern>();

        [XmlIgnore]
        public List<CDirectoryPattern> ParentDirectories
        {
            get { return _directories; }
            // Replaces the list and rebuilds ParentDirectoryIds without duplicates; value must not
            // be null.
            set
            {
                ParentDirectoryIds.Clear();

                _directories = value;
                foreach (var cDirectoryPattern in value)
                {
                    if (!ParentDirectoryIds.Contains(cDirectoryPattern.Id))
                    {
                        ParentDirectoryIds.Add(cDirectoryPattern.Id);
                    }
                }
            }
        }

        private List<long> _parentDirectoryIds = new List<long>();

        public List<long> ParentDirectoryIds
        {
            get { return _parentDirectoryIds; }
            set { _parentDirectoryIds = value; }
        }

        public CFilePattern(string patternName, List<CDirectoryPattern> parentDirectories, List<string> fileRegexeses)
            : base(patternName, PatternType.FILE)
        {
            ParentDirectories = parentDirectories;
            FileRegexes = fileRegexeses;
        }

        public CFilePattern()
            : base(PatternType.FILE)
        {
        }

        /// <summary>
        /// Adds to the live list instead of going through the setter, so it updates both lists by
        /// hand; a directory that is already present is ignored.
        /// </summary>
        public void AddParentDir(CDirectoryPattern dirPattern)
        {
            if (_directories.Contains(dirPattern))
            {
                return;
            }
            _directories.Add(dirPattern);
            if (!_parentDirectoryIds.Contains(dirPattern.Id))
            {
                _parentDirectoryIds.Add(dirPattern.Id);
            }
        }

        /// <summary>
        /// Reassigning the same list after the removal makes the setter rebuild ParentDirectoryIds.
        /// </summary>
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var directoryPattern = patternToBeRemoved as CDirectoryPattern;
            if (directoryPattern != null)
            {
                var parentDirectories = ParentDirectories;
                parentDirectories.Remove(directoryPattern);
                ParentDirectories = parentDirectories;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// True when any parent directory's category is blacklisted; with no parent directories it
        /// is false.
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
            return ParentDirectories.Any(cDirectoryPattern =>cDirectoryPattern.IsBlacklisted(ignoredPatternIds));
        }

        /// <summary>
        /// With a filter set, a file that has no parent directories is excluded.
        /// </summary>
        public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
        {
            if (onlySearchThesePatterns == null)
            {
                return true;
            }

            return ParentDirectories.Any(cDirectoryPattern => cDirectoryPattern.IsWhitelisted(onlySearchThesePatterns));
        }

        /// <summary>
        /// Unlike the directory check, an empty directory list gives false here, because Any over
        /// no elements is false.
        /// </summary>
        public bool IsNeededKeyOrFileStringExisting()
        {
            return ParentDirectories.Any(
                cDirectoryPattern => cDirectoryPattern.IsNeededKeyOrFileStringExisting());
        }
    }
}
