/*
 * Models one node in a tree of categories that directory patterns point to. The ParentCategory
 * setter keeps both directions of the tree in step by moving the node between parents'
 * ChildCategories lists, while SetAsParentInChildPatterns restores only the upward links, which
 * XmlIgnore leaves out of serialization. For filtering, whitelisting climbs to the ancestors and
 * blacklisting looks at this node's Id alone. The key-or-file check tests the registry and the
 * file system for semicolon-separated paths.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ChuckCore.Helpers;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;

namespace ChuckCore.Model.Patterns
{
    public class CCategoryPattern : CPattern
    {
        /// <summary>
        /// Holds semicolon-separated registry or file-system paths, which may contain placeholders;
        /// when it is empty, IsNeededKeyOrFileStringExisting passes.
        /// </summary>
        public string CheckForKeyOrFileString { get; set; }

        private CCategoryPattern _parentCategory;

        [XmlIgnore]
        public CCategoryPattern ParentCategory
        {
            get
            {
                return _parentCategory;
            }
            set
            {
                // Detaches this node from the old parent's ChildCategories before linking it to
                // the new parent, so moving it does not leave it listed under the old one; the new
                // parent's ChildCategories must not be null.
                if (_parentCategory != null)
                {
                    _parentCategory.ChildCategories.Remove(this);
                }
                _parentCategory = value;
                if (_parentCategory != null)
                {
                    _parentCategory.ChildCategories.Add(this);
                }
            }
        }
        
        public string ImageName { get; set; }

        public List<CCategoryPattern> ChildCategories { get; set; }

        public CCategoryPattern(string patternName, CCategoryPattern parentCategory)
            : base(patternName, PatternType.CATEGORY)
        {
            ParentCategory = parentCategory;
            ChildCategories = new List<CCategoryPattern>();
        }

        public CCategoryPattern(string patternName, CCategoryPattern parentCategory, string imageName)
            : base(patternName, PatternType.CATEGORY)
        {
            ParentCategory = parentCategory;
            ChildCategories = new List<CCategoryPattern>();
            ImageName = imageName;
        }
        
        public CCategoryPattern(string patternName, CCategoryPattern parentCategory, List<CCategoryPattern> childCategories)
            : base(patternName, PatternType.CATEGORY)
        {
            ParentCategory = parentCategory;
            ChildCategories = childCategories;
        }

        public CCategoryPattern(string patternName, CCategoryPattern parentCategory, List<CCategoryPattern> childCategories, string imageName = null)
            : base(patternName, PatternType.CATEGORY)
        {
            ParentCategory = parentCategory;
            ChildCategories = childCategories;
            ImageName = imageName;
        }

        public CCategoryPattern()
            : base(PatternType.CATEGORY)
        {
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return base.ToString ();
            }

            return Name;
        }

        /// <summary>
        /// True when the given category has this node's Id or the Id of any descendant, searched
        /// depth-first; for A → B → C, A.HasChildInTree(C) is true and C.HasChildInTree(A) is
        /// false.
        /// </summary>
        public bool HasChildInTree(CCategoryPattern cCategoryPattern)
        {
            return Id == cCategoryPattern.Id || ChildCategories.Any(
                categoryPattern =>
                categoryPattern.HasChildInTree (cCategoryPattern));
        }

        /// <summary>
        /// Writes the backing field directly so the setter does not add each child to
        /// ChildCategories a second time; only direct children are updated.
        /// </summary>
        public void SetAsParentInChildPatterns()
        {
            foreach (var cChildCategory in ChildCategories)
            {
                cChildCategory._parentCategory = this;
            }
        }

        /// <summary>
        /// Only categories are acted on. It drops the category from the children and, if it was the
        /// parent, clears ParentCategory, whose setter also removes this node from that category's
        /// child list.
        /// </summary>
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var category = patternToBeRemoved as CCategoryPattern;

            if (category == null)
            {
                return;
            }
            if (ChildCategories != null)
            {
                ChildCategories.Remove(category);
            }
            if (ParentCategory == category)
            {
                ParentCategory = null;
            }
        }

        /// <summary>
        /// Returns descendants in pre-order, each child followed by its subtree: A with children B
        /// (which has child C) and D yields B, C, D. A null or empty child list yields an empty
        /// list.
        /// </summary>
        public IEnumerable<CCategoryPattern> RecursivelyGetChildCategories()
        {
            List<CCategoryPattern> categories = new List<CCategoryPattern>();

            if (ChildCategories == null)
            {
                return categories;
            }
            if (ChildCategories.Count == 0)
            {
                return categories;
            }

            foreach (var childCategory in ChildCategories)
            {
                categories.Add(childCategory);
                categories.AddRange(childCategory.RecursivelyGetChildCategories());
            }

            return categories;
        }

        /// <summary>
        /// Looks only at this category's own Id: true when the map holds the Id with value true,
        /// and false when the Id is absent or mapped to false.
        /// </summary>
        public bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            if (ignoredPatternIds.Count == 0)
            {
                return false;
            }
            if (!ignoredPatternIds.Keys.Contains(Id))
            {
                return false;
            }
            return ignoredPatternIds[Id];
        }

        /// <summary>
        /// Lower-cases the string, splits it on ';', resolves each condition's placeholders and
        /// returns true at the first resolved path found as a registry key, file or directory;
        /// "a;b" checks a's paths before b's.
        /// </summary>
        public bool IsNeededKeyOrFileStringExisting()
        {
            if (string.IsNullOrEmpty(CheckForKeyOrFileString))
            {
                return true;
            }

            var lowerCheckForKeyOrFileString = CheckForKeyOrFileString.ToLowerInvariant();
            var allConditions = lowerCheckForKeyOrFileString.Split(new[] { ';' }, int.MaxValue, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var condition in allConditions)
            {
                if (string.IsNullOrEmpty(condition))
                {
                    continue;
                }

                var resolvedPaths = FilePathHelper.ReplacePathPlaceholders(condition);
                // A condition whose placeholders resolve to nothing does not match; the later
                // conditions are still checked.
                if (resolvedPaths.Count == 0)
                {
                    continue;
                }

                if (resolvedPaths.Any(CheckFileOrRegistryKeyOk))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the registry first, then files, then directories; an exception from either
        /// file-system check counts as not found, so the next check still runs.
        /// </summary>
        private bool CheckFileOrRegistryKeyOk(string path)
        {
            if (RegistryHives.IsKeyExisting(path))
            {
                return true;
            }

            try
            {
                if (System.IO.File.Exists(path))
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
            }

            try
            {
                if (System.IO.Directory.Exists(path))
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// A null list means no restriction. Otherwise the category passes when its own Id or any
        /// ancestor's Id is listed, so listing Id 5 also admits every category below category 5.
        /// </summary>
        public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
        {
            if (onlySearchThesePatterns == null)
            {
                return true;
            }
            
            if (onlySearchThesePatterns.Contains(Id))
            {
                return true;
            }

            return ParentCategory != null && ParentCategory.IsWhitelisted(onlySearchThesePatterns);
        }
    }
}
