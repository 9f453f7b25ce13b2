/*
 * Models a group in a tree of groups; each group owns patterns and a synchronized list of states.
 * Group links (the parent and the move-to targets after success, failure or no result) are
 * XmlIgnore'd object references mirrored by Id fields, and Patterns is mirrored by PatternIds, so
 * the setters keep each Id current. RemoveReferences clears links to a deleted pattern.
 * MoveStateToNewGroup shifts a state between two groups' States while holding both locks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ChuckCore.Collections;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Extensionmethods;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Model.Patterns
{
    public class CGroup : CPattern
    {
        private CGroup _parentGroup;
        public Enums.Action GroupAction;
        /// <summary>
        /// Each of the three MoveToGroupAfter*Id fields holds long.MinValue when its matching group
        /// is null.
        /// </summary>
        public long MoveToGroupAfterSuccessId;
        private CGroup _moveToGroupAfterSuccess;
        public long MoveToGroupAfterFailureId;
        private CGroup _moveToGroupAfterFailure;
        public long MoveToGroupAfterNoResultId;
        private CGroup _moveToGroupAfterNoResult;

        [XmlIgnore]
        public CGroup MoveToGroupAfterSuccess
        {
            get
            {
                return _moveToGroupAfterSuccess;
            }
            set
            {
                _moveToGroupAfterSuccess = value;
                MoveToGroupAfterSuccessId = value == null ? long.MinValue :value.Id;
            }
        }
        [XmlIgnore]
        public CGroup MoveToGroupAfterFailure
        {
            get
            {
                return _moveToGroupAfterFailure;
            }
            set
            {
                _moveToGroupAfterFailure = value;
                MoveToGroupAfterFailureId = value == null ? long.MinValue : value.Id;
            }
        }

        private List<CPattern> _patterns = new List<CPattern>();

        [XmlIgnore]
        public List<CPattern> Patterns
        {
            get { return _patterns; }
             set
            {
                // Rebuilds PatternIds from the new list in order; unlike AddPattern, it does not
                // skip repeated patterns.
                _patterns = value;
                PatternIds.Clear();
                foreach (var pattern in value)
                {
                    PatternIds.Add(pattern.Id);
                }
            }
        }

        public List<long> PatternIds = new List<long>();

        [XmlIgnore]
        public CGroup MoveToGroupAfterNoResult
        {
            get
            {
                return _moveToGroupAfterNoResult;
            }
            set
            {
                _moveToGroupAfterNoResult = value;
                MoveToGroupAfterNoResultId = value == null ? long.MinValue : value.Id;
            }
        }

        [XmlIgnore]
        public CGroup ParentGroup
        {
            get
            {
                return _parentGroup;
            }
            // Moves this group from the old parent's ChildGroups to the new parent's list; the new
            // parent's ChildGroups must not be null.
            set
            {
                if (_parentGroup != null)
                {
                    _parentGroup.ChildGroups.Remove(this);
                }
                _parentGroup = value;
                if (_parentGroup != null)
                {
                    _parentGroup.ChildGroups.Add(this);
                }
            }
        }

        public List<CGroup> ChildGroups { get; set; }

        public int ExecutionOrderIndex { get; set; }

        /// <summary>
        /// MoveStateToNewGroup guards this list by locking the list object itself.
        /// </summary>
        private SynchronizedList<AbstractState> _states = new SynchronizedList<AbstractState>();

        [XmlIgnore]
        public SynchronizedList<AbstractState> States
        {
            get {  return _states;}
            set { _states = value;  }
        }

        /// <summary>
        /// ParentGroup is set before ChildGroups is created; this works because the setter only
        /// touches the parent's list.
        /// </summary>
        public CGroup(string patternName, CGroup parentGroup)
            : base(patternName, PatternType.GROUP)
        {
            ParentGroup = parentGroup;
            ChildGroups = new List<CGroup>();
        }

        public CGroup(string patternName, CGroup parentGroup, List<CCategoryPattern> childCategories)
            : base(patternName, PatternType.GROUP)
        {
            ParentGroup = parentGroup;
            ChildGroups = new List<CGroup>();
        }

        /// <summary>
        /// Leaves ChildGroups null; HasChildInTree and GetAllChildGroups treat a null list as no
        /// children.
        /// </summary>
        public CGroup()
            : base(PatternType.GROUP)
        {
            States = new SynchronizedList<AbstractState>();
        }

        /// <summary>
        /// Builds a backslash path from the root by recursing through the parents' ToString: Leaf
        /// under Sub under Root prints Root\Sub\Leaf.
        /// </summary>
        public override string ToString()
        {
            if (ParentGroup != null)
            {
                return string.Concat(ParentGroup, @"\", Name);
            }
            else
            {
                return Name;
            }
        }

        /// <summary>
        /// Matches by Id on this group or on any descendant; a null child list ends the search at
        /// that node.
        /// </summary>
        public bool HasChildInTree(CGroup cGroup)
        {
            return Id == cGroup.Id || (ChildGroups != null && ChildGroups.Any(
                childGroup =>
                childGroup.HasChildInTree(cGroup)));
        }


        /// <summary>
        /// Restores parent links through the whole subtree by writing the backing field, so no
        /// group is added to ChildGroups again; ChildGroups must be non-null at every level.
        /// </summary>
        public void SetAsParentInChildGroups()
        {
            foreach (var childGroup in ChildGroups)
            {
                childGroup._parentGroup = this;
                childGroup.SetAsParentInChildGroups();
            }
        }

        /// <summary>
        /// For a removed group, it drops the group from the children and clears any move-to target
        /// or parent that is that same group; the parent setter also detaches this group from it. A
        /// pattern of any type is then removed from Patterns, and the list is reassigned so that
        /// PatternIds is rebuilt.
        /// </summary>
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var group = patternToBeRemoved as CGroup;

            if (group != null)
            {
                if (ChildGroups != null)
                {
                    ChildGroups.Remove(group);
                }
                if (MoveToGroupAfterFailure != null)
                {
                    if (MoveToGroupAfterFailure == group)
                    {
                        MoveToGroupAfterFailure = null;
                    }
                }
                if (MoveToGroupAfterNoResult != null)
                {
                    if (MoveToGroupAfterNoResult == group)
                    {
                        MoveToGroupAfterNoResult = null;
                    }
                }
                if (MoveToGroupAfterSuccess != null)
                {
                    if (MoveToGroupAfterSuccess == group)
                    {
                        MoveToGroupAfterSuccess = null;
                    }
                }
                if (ParentGroup != null)
                {
                    if (ParentGroup == group)
                    {
                        ParentGroup = null;
                    }
                }
            }
            if (Patterns != null)
            {
                var patterns = Patterns;
                patterns.Remove(patternToBeRemoved);
                Patterns = patterns;
            }
        }

        /// <summary>
        /// Post-order: each child's descendants come before the child, so A with child B, which has
        /// child C, yields C, B.
        /// </summary>
        public IEnumerable<CGroup> GetAllChildGroups()
        {
            List<CGroup> childGroups = new List<CGroup>();

            if (ChildGroups != null)
            {
                foreach (var cGroup in ChildGroups)
                {
                    childGroups.AddRange(cGroup.GetAllChildGroups());
                    childGroups.Add(cGroup);
                }
            }

            return childGroups;
        }

        /// <summary>
        /// Does nothing when any argument is null. Inside both locks the state is removed from the
        /// old list and added to the new one only if it is missing there. When both groups are the
        /// same object, the second lock re-enters the lock already held.
        /// </summary>
        public static void MoveStateToNewGroup(AbstractState state, CGroup oldGroup, CGroup newGroup)
        {
            if (state == null)
            {
                return;
            }
            if (oldGroup == null)
            {
                return;
            }
            if (newGroup == null)
            {
                return;
            }

            // Locks are taken in Id order, so two calls moving between the same two groups in
            // opposite directions wait for each other instead of each holding one lock.
            var firstGroup = oldGroup.Id <= newGroup.Id ? oldGroup : newGroup;
            lock (firstGroup.States)
            {
                lock ((firstGroup == oldGroup ? newGroup : oldGroup).States)
                {
                    oldGroup.States.Remove(state);
                    if (!newGroup.States.Contains(state))
                    {
                        newGroup.States.Add(state);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the list on first use and adds to Patterns and PatternIds directly, each only if
        /// the entry is not there yet, so neither list gets duplicates.
        /// </summary>
        public void AddPattern(CPattern newPattern)
        {
            if (Patterns == null)
            {
                Patterns = new List<CPattern>();
            }

            if (!Patterns.Contains(newPattern))
            {
                Patterns.Add(newPattern);
            }
            if (!PatternIds.Contains(newPattern.Id))
            {
                PatternIds.Add(newPattern.Id);
            }
        }

        /// <summary>
        /// States that are not an AbstractState are ignored.
        /// </summary>
        internal static void MoveStateToNewGroup(IDeletableState deletableState, CGroup oldGroup, CGroup newGroup)
        {
            var currentAsAbstractState = deletableState as AbstractState;

            if (currentAsAbstractState == null)
            {
                return;
            }

            MoveStateToNewGroup(currentAsAbstractState, oldGroup, newGroup);
        }
    }
}
