using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using ChuckCore.Model.Patterns;
using ChuckCore.Patterns;

namespace ChuckCore.LoadSave
{
    /// <summary>
    /// Loads a pattern description file: the XmlSerializer form of a List&lt;CPattern&gt;, plain in a
    /// .xml file, encrypted in a .snf file. The links between the patterns are rebuilt from their
    /// Id fields, and the group mapping from the groups' PatternIds.
    /// </summary>
    public class DescriptionFileLoader
    {
        /// <summary>
        /// Only a ".snf" ending, in any case, selects the encrypted form. Every other path is read
        /// as plain XML.
        /// </summary>
        public DescriptionFileLoader(string path)
        {
            var serializer = CreateSerializer();
            if (path.EndsWith(".snf", StringComparison.OrdinalIgnoreCase))
            {
                var document = new AbSysStatXmlDocument();
                document.Load(path);
                using (var reader = new XmlNodeReader(document))
                {
                    Patterns = (List<CPattern>)serializer.Deserialize(reader);
                }
            }
            else
            {
                using (var stream = File.OpenRead(path))
                {
                    Patterns = (List<CPattern>)serializer.Deserialize(stream);
                }
            }
            RebuildLinks(Patterns);
            GroupPatternMapping = new GroupPatternMapping();
            GroupPatternMapping.ApplyGroupMappingsFromIds(Patterns);
        }

        public List<CPattern> Patterns { get; private set; }

        public GroupPatternMapping GroupPatternMapping { get; private set; }

        /// <summary>
        /// CPattern names no derived types, so all of them are passed to the serializer.
        /// </summary>
        public static XmlSerializer CreateSerializer()
        {
            // Only types in CPattern's own assembly are found, including indirect subclasses. The
            // serializer cannot read a pattern type defined anywhere else.
            var patternTypes = typeof(CPattern).Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(typeof(CPattern)) && !type.IsAbstract)
                .ToArray();
            return new XmlSerializer(typeof(List<CPattern>), patternTypes);
        }

        private static void RebuildLinks(List<CPattern> patterns)
        {
            // Child groups and child categories are serialized inside their parents, so they are
            // looked up together with the top-level patterns.
            var groups = patterns.OfType<CGroup>().ToList();
            var categories = patterns.OfType<CCategoryPattern>().ToList();
            // The loop runs over a copy because groups grows inside it, and the Contains check
            // keeps each group listed once.
            foreach (var group in groups.ToList())
            {
                groups.AddRange(group.GetAllChildGroups().Where(child => !groups.Contains(child)));
            }
            foreach (var category in categories.ToList())
            {
                categories.AddRange(category.RecursivelyGetChildCategories().Where(child => !categories.Contains(child)));
            }
            var byId = new Dictionary<long, CPattern>();
            // A later entry with an Id already seen replaces the earlier one. Top-level patterns
            // therefore yield to nested groups, and those to nested categories, with the same Id.
            foreach (var pattern in patterns.Concat(groups).Concat(categories))
            {
                byId[pattern.Id] = pattern;
            }

            foreach (var group in groups.Where(group => group.ChildGroups == null))
            {
                group.ChildGroups = new List<CGroup>();
            }
            foreach (var group in groups)
            {
                group.SetAsParentInChildGroups();
                // Ids that are unknown or point to a pattern of another kind are dropped from
                // these lists.
                group.Patterns = group.PatternIds.ToList().Select(id => Find<CPattern>(byId, id)).Where(p => p != null).ToList();
                // These stay null when the Id is unknown or names something other than a group.
                group.MoveToGroupAfterSuccess = Find<CGroup>(byId, group.MoveToGroupAfterSuccessId);
                group.MoveToGroupAfterFailure = Find<CGroup>(byId, group.MoveToGroupAfterFailureId);
                group.MoveToGroupAfterNoResult = Find<CGroup>(byId, group.MoveToGroupAfterNoResultId);
            }
            foreach (var category in categories)
            {
                if (category.ChildCategories == null)
                {
                    category.ChildCategories = new List<CCategoryPattern>();
                }
                category.SetAsParentInChildPatterns();
            }
            // The remaining links are set only on patterns in the top-level list. Groups and
            // categories are the only nested patterns collected above.
            foreach (var directoryPattern in patterns.OfType<CDirectoryPattern>())
            {
                directoryPattern.Disks = directoryPattern.DiskPatternIds.ToList().Select(id => Find<CDiskPattern>(byId, id)).Where(p => p != null).ToList();
                directoryPattern.Category = Find<CCategoryPattern>(byId, directoryPattern.CategoryId);
            }
            foreach (var filePattern in patterns.OfType<CFilePattern>())
            {
                filePattern.ParentDirectories = filePattern.ParentDirectoryIds.ToList().Select(id => Find<CDirectoryPattern>(byId, id)).Where(p => p != null).ToList();
            }
            foreach (var contentPattern in patterns.OfType<CFileContentPattern>())
            {
                contentPattern.ParentFilePattern = Find<CFilePattern>(byId, contentPattern.ParentFilePatternId);
            }
            foreach (var registryPattern in patterns.OfType<CRegistryPattern>())
            {
                registryPattern.Category = Find<CCategoryPattern>(byId, registryPattern.CategoryId);
            }
            foreach (var registryDataPattern in patterns.OfType<CRegistryDataPattern>())
            {
                registryDataPattern.ParentRegistryKey = Find<CRegistryPattern>(byId, registryDataPattern.ParentRegistryPatternId);
            }
        }

        /// <summary>
        /// Returns null both for an unknown Id and for a pattern that is not a T.
        /// </summary>
        private static T Find<T>(IDictionary<long, CPattern> byId, long id) where T : CPattern
        {
            CPattern pattern;
            return byId.TryGetValue(id, out pattern) ? pattern as T : null;
        }
    }
}
