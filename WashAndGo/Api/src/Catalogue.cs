using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChuckCore.LoadSave;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using WashAndGo.Api.Results.ResultTree;

namespace WashAndGo.Api
{
    /// <summary>
    /// The software catalogue of an application: the category tree of its pattern description
    /// file &lt;appName&gt;.xml, which lies beside the program.
    /// </summary>
    internal class Catalogue
    {
        /// <summary>
        /// One catalogue per application name for the whole process; the file is read only on the
        /// first Get, and the lock in Get guards this dictionary.
        /// </summary>
        private static readonly Dictionary<string, Catalogue> s_catalogues = new Dictionary<string, Catalogue>();

        /// <summary>
        /// Shared by all catalogues and decremented before use, so the first trace id is -1 and ids
        /// keep falling over the life of the process.
        /// </summary>
        private static long s_lastTraceId;
        private readonly string _appName;
        private readonly List<CCategoryPattern> _rootCategories = new List<CCategoryPattern>();
        private readonly Dictionary<long, CCategoryPattern> _categories = new Dictionary<long, CCategoryPattern>();
        /// <summary>
        /// Maps each category id to its parent's id. Roots have long.MinValue, which ends the walk
        /// in GetIgnoredCategoryIds.
        /// </summary>
        private readonly Dictionary<long, long> _parentIds = new Dictionary<long, long>();

        private Catalogue(string appName)
        {
            _appName = appName;
            var loader = new DescriptionFileLoader(GetFilePath(appName));
            var categories = loader.Patterns.OfType<CCategoryPattern>().ToList();
            // A category listed as the child of another one is no root, even when the file also
            // lists it on its own.
            var childIds = new HashSet<long>(categories.SelectMany(category => category.RecursivelyGetChildCategories()).Select(category => category.Id));
            foreach (var category in categories.Where(category => !childIds.Contains(category.Id)))
            {
                // A root id the file lists twice is added only once, the first time.
                if (!_categories.ContainsKey(category.Id))
                {
                    _rootCategories.Add(category);
                    // long.MinValue marks "no parent", so no category may use it as an id.
                    AddCategory(category, long.MinValue);
                }
            }
        }

        public static string GetFilePath(string appName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, appName + ".xml");
        }

        public static Catalogue Get(string appName)
        {
            lock (s_catalogues)
            {
                Catalogue catalogue;
                if (!s_catalogues.TryGetValue(appName, out catalogue))
                {
                    catalogue = new Catalogue(appName);
                    s_catalogues.Add(appName, catalogue);
                }
                return catalogue;
            }
        }

        private void AddCategory(CCategoryPattern category, long parentId)
        {
            // Indexers overwrite, so a category reached twice keeps the parent it was last reached
            // from.
            _categories[category.Id] = category;
            _parentIds[category.Id] = parentId;
            if (category.ChildCategories == null)
            {
                return;
            }
            foreach (var child in category.ChildCategories)
            {
                AddCategory(child, category.Id);
            }
        }

        /// <summary>
        /// Ids of all categories that are excluded, either themselves or through a parent, or
        /// through one of the extra ids; the engine checks only a category's own id.
        /// </summary>
        public Dictionary<long, bool> GetIgnoredCategoryIds(IEnumerable<long> extraIds)
        {
            var extra = new HashSet<long>(extraIds);
            var ignored = new Dictionary<long, bool>();
            foreach (long id in _categories.Keys)
            {
                // Walks from the category up through its parents to the root. Ids that are not
                // ignored are absent from the result, never set to false.
                for (long current = id; current != long.MinValue; current = _parentIds[current])
                {
                    if (extra.Contains(current) || IgnoredApplications.IsIgnored(_appName, current))
                    {
                        ignored[id] = true;
                        break;
                    }
                }
            }
            return ignored;
        }

        /// <summary>
        /// Builds a tree with a root named after the application. With states given, only the root
        /// categories and the categories holding some of them are taken, and each state becomes a
        /// node under its category.
        /// </summary>
        public ResultTreeNode CreateTree(IEnumerable<AbstractState> states, out Dictionary<long, ResultTreeNode> nodes)
        {
            nodes = new Dictionary<long, ResultTreeNode>();
            // The application root has id 0 and no parent. It is never put into nodes.
            var root = new ResultTreeNode(_appName, 0, _appName, ResultTreeNodeType.Software, null);
            Dictionary<long, List<AbstractState>> statesByCategory = null;
            // With null states the whole catalogue is built. With an empty sequence only the root
            // categories remain.
            if (states != null)
            {
                statesByCategory = new Dictionary<long, List<AbstractState>>();
                foreach (var state in states)
                {
                    var category = GetCategory(state);
                    // States without a category do not appear in the tree.
                    if (category == null)
                    {
                        continue;
                    }
                    if (!statesByCategory.ContainsKey(category.Id))
                    {
                        statesByCategory.Add(category.Id, new List<AbstractState>());
                    }
                    statesByCategory[category.Id].Add(state);
                }
            }
            foreach (var category in _rootCategories)
            {
                AddNode(category, root, statesByCategory, nodes);
            }
            return root;
        }

        private bool AddNode(CCategoryPattern category, ResultTreeNode parent,
            Dictionary<long, List<AbstractState>> statesByCategory, Dictionary<long, ResultTreeNode> nodes)
        {
            var children = category.ChildCategories ?? new List<CCategoryPattern>();
            // Categories with children become Software nodes, leaves become Application nodes.
            var type = children.Count > 0 ? ResultTreeNodeType.Software : ResultTreeNodeType.Application;
            var node = new ResultTreeNode(_appName, category.Id, category.Name, type, parent) { ImageName = category.ImageName };
            // Without states, every category counts as used.
            bool used = statesByCategory == null;
            List<AbstractState> states;
            if (statesByCategory != null && statesByCategory.TryGetValue(category.Id, out states))
            {
                foreach (var state in states)
                {
                    AddTraceNode(state, node);
                }
                used = true;
            }
            foreach (var child in children)
            {
                // |= rather than || so every child is still visited and added after one is found
                // used.
                used |= AddNode(child, node, statesByCategory, nodes);
            }
            // nodes only receives categories that are kept in the tree.
            if (used)
            {
                nodes[category.Id] = node;
            }
            else if (parent.Parent != null)
            {
                // A root category, such as SEARCH, stays in the tree even when empty.
                parent.Children.Remove(node);
            }
            // Tells the caller whether this subtree holds any state.
            return used;
        }

        private void AddTraceNode(AbstractState state, ResultTreeNode parent)
        {
            ResultTreeNodeType type = ResultTreeNodeType.File;
            long size = 0;
            // Registry and other states are named by ToString.
            string name = state.ToString();
            var deletable = state as ChuckCore.Model.Interfaces.IDeletableState;
            if (state is DirectoryState)
            {
                type = ResultTreeNodeType.Directory;
                name = deletable.GetName();
            }
            else if (state is FileState)
            {
                name = deletable.GetName();
                // Only files and file contents carry a size. Directories and registry keys stay at
                // 0.
                size = deletable.Size;
            }
            else if (state is FileContentState)
            {
                name = ((FileContentState)state).FileState.GetName();
                size = ((FileContentState)state).Size;
            }
            else if (state is RegistryKeyState)
            {
                type = ((RegistryKeyState)state).IsOnlyRegistryKey ? ResultTreeNodeType.Registry : ResultTreeNodeType.RegistryKeyData;
            }
            // Traces get negative ids of their own, so they never equal a catalogue node.
            long id = System.Threading.Interlocked.Decrement(ref s_lastTraceId);
            new ResultTreeNode(_appName, id, name, type, parent).OwnSize = size;
        }

        /// <summary>
        /// The category a state was found for, or null.
        /// </summary>
        public static CCategoryPattern GetCategory(AbstractState state)
        {
            // Files and file contents take the category of their file pattern's directories.
            // Directories and registry keys take their own.
            if (state is FileState)
            {
                return GetCategory(((FileState)state).FilePattern);
            }
            if (state is DirectoryState)
            {
                return ((DirectoryState)state).DirectoryPattern.Category;
            }
            if (state is RegistryKeyState)
            {
                return ((RegistryKeyState)state).RegistryKeyPattern.Category;
            }
            if (state is FileContentState)
            {
                // The content pattern must be a CFileContentPattern, or this cast throws.
                return GetCategory(((CFileContentPattern)((FileContentState)state).FileContentPattern).ParentFilePattern);
            }
            return null;
        }

        private static CCategoryPattern GetCategory(CFilePattern filePattern)
        {
            if (filePattern == null)
            {
                return null;
            }
            // The first parent directory in list order that has a category decides. The result is
            // null when none has one.
            return filePattern.ParentDirectories.Select(directory => directory.Category).FirstOrDefault(category => category != null);
        }
    }
}
