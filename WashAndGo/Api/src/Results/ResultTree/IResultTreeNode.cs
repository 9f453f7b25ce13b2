using System;
using System.Collections.Generic;

namespace WashAndGo.Api.Results.ResultTree
{
    /// <summary>
    /// Node of the software catalogue or of a search result.
    /// </summary>
    public interface IResultTreeNode
    {
        IEnumerable<IResultTreeNode> ChildNodes { get; }
        ResultTreeNodeType TreeNodeType { get; }

        /// <summary>
        /// True when this node or one of its parents is excluded from cleaning. The value is kept
        /// by id, so every tree of the same catalogue sees it.
        /// </summary>
        bool IgnoredByCleaner { get; set; }

        /// <summary>
        /// Icon of the node, or null when there is none.
        /// </summary>
        Uri Image { get; }

        /// <summary>
        /// Bytes of all files under this node.
        /// </summary>
        long CleanDataSize { get; }

        string GetDisplayName(bool isGerman);
        IResultTreeNode GetChildNodeWithName(string name);
        IEnumerable<IResultTreeNode> GetAllSubnodesOfType(ResultTreeNodeType type);
    }
}
