using System;
using System.Collections.Generic;
using System.Linq;

namespace WashAndGo.Api.Results.ResultTree
{
    /// <summary>
    /// Node of a result tree. Nodes are equal when their ids are equal, so nodes of two trees of
    /// the same catalogue compare equal.
    /// </summary>
    internal class ResultTreeNode : IResultTreeNode
    {
        private readonly List<ResultTreeNode> _childNodes = new List<ResultTreeNode>();
        private readonly string _appName;
        private long _size;

        /// <summary>
        /// The name may hold an English and a German text, separated by '|'.
        /// </summary>
        public ResultTreeNode(string appName, long id, string name, ResultTreeNodeType type, ResultTreeNode parent)
        {
            _appName = appName;
            Id = id;
            Name = name ?? "";
            TreeNodeType = type;
            Parent = parent;
            if (parent != null)
            {
                // The parent's list is the only link downward, so a node is part of the tree as
                // soon as it is constructed.
                parent._childNodes.Add(this);
            }
        }

        public long Id { get; private set; }
        public string Name { get; private set; }
        public ResultTreeNodeType TreeNodeType { get; private set; }
        public ResultTreeNode Parent { get; private set; }
        public string ImageName { get; set; }

        public IEnumerable<IResultTreeNode> ChildNodes
        {
            get { return _childNodes.Cast<IResultTreeNode>(); }
        }

        internal List<ResultTreeNode> Children
        {
            get { return _childNodes; }
        }

        public bool IgnoredByCleaner
        {
            get
            {
                // Walks up to the root, so ignoring a software node ignores every node under it.
                // Each step takes the lock and looks the id up.
                for (var node = this; node != null; node = node.Parent)
                {
                    if (IgnoredApplications.IsIgnored(_appName, node.Id))
                    {
                        return true;
                    }
                }
                return false;
            }
            // Stores only this node's own id. Setting false does not clear an ignored parent, so
            // the getter can still return true.
            set { IgnoredApplications.SetIgnored(_appName, Id, value); }
        }

        public Uri Image
        {
            get
            {
                if (string.IsNullOrEmpty(ImageName))
                {
                    return null;
                }
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", ImageName);
                // Null when the file is missing from the Images folder of the program.
                return System.IO.File.Exists(path) ? new Uri(path) : null;
            }
        }

        /// <summary>
        /// Own size plus the sizes of all child nodes.
        /// </summary>
        public long CleanDataSize
        {
            // Computed over the whole subtree on every read, nothing cached. Example: own 100 with
            // children of 50 and 20 gives 170.
            get { return _size + _childNodes.Sum(node => node.CleanDataSize); }
        }

        internal long OwnSize
        {
            set { _size = value; }
        }

        public string GetDisplayName(bool isGerman)
        {
            string[] names = Name.Split('|');
            // Example: "Cookies|Kekse" gives "Kekse" for German and "Cookies" otherwise. A name
            // without '|' gives itself in both cases.
            return isGerman && names.Length > 1 ? names[1] : names[0];
        }

        public IResultTreeNode GetChildNodeWithName(string name)
        {
            // Matches either the full stored name or its English part.
            return _childNodes.FirstOrDefault(node => node.Name == name || node.GetDisplayName(false) == name);
        }

        public IEnumerable<IResultTreeNode> GetAllSubnodesOfType(ResultTreeNodeType type)
        {
            return GetAllSubnodes().Where(node => node.TreeNodeType == type).Cast<IResultTreeNode>();
        }

        internal IEnumerable<ResultTreeNode> GetAllSubnodes()
        {
            // Pre-order: each child comes before its own subnodes.
            foreach (var child in _childNodes)
            {
                yield return child;
                foreach (var node in child.GetAllSubnodes())
                {
                    yield return node;
                }
            }
        }

        public override bool Equals(object obj)
        {
            var node = obj as ResultTreeNode;
            // Only the id is compared, so nodes of different trees with the same id are equal.
            // GetHashCode has to stay on the id too.
            return node != null && node.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return GetDisplayName(false);
        }
    }
}
