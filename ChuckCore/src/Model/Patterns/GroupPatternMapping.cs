/*
 * Keeps a two-way index between groups and patterns: one dictionary maps each group to its
 * patterns and the other maps each pattern to its groups. Both are changed only under one lock.
 * Groups are matched by Name when mappings are added, so separate CGroup objects with the same
 * name share one entry under the instance that arrived first. The index can be filled from groups'
 * Patterns lists, from their PatternIds, or by merging another mapping.
 */
using System.Collections.Generic;
using System.Linq;
using ChuckCore.CModel.Enums;
using ChuckCore.Model.Patterns;
using ChuckCore.Task;

namespace ChuckCore.Model.Patterns
{
    public class GroupPatternMapping
    {
        /// <summary>
        /// Guards both dictionaries together, so an update changes both maps before another thread
        /// sees either.
        /// </summary>
        private readonly object _sycLock = new object();
        private readonly Dictionary<CGroup, List<CPattern>> _groupPatternMap = new Dictionary<CGroup, List<CPattern>>();
        private readonly Dictionary<CPattern, List<CGroup>> _patternGroupMap = new Dictionary<CPattern, List<CGroup>>();

        public GroupPatternMapping()
        {
        }

        /// <summary>
        /// Builds the index from each group's Patterns object list; a non-group pattern is mapped
        /// only when some group lists it.
        /// </summary>
        public GroupPatternMapping(IEnumerable<CPattern> patterns)
        {
            foreach (var pattern in patterns)
            {
                if (pattern is CGroup)
                {
                    var group = pattern as CGroup;

                    if (group.Patterns != null)
                    {
                        foreach (var childPattern in group.Patterns)
                        {
                            AddMapping(group, childPattern);
                        }
                    }
                }
            }
        }

        public void AddMapping(IEnumerable<CGroup> cGroups, CPattern cPattern)
        {
            foreach (var cGroup in cGroups)
            {
                AddMapping(cGroup, cPattern);
            }
        }

        /// <summary>
        /// Swaps in the first known group with the same Name, then adds the pattern under that
        /// group and the group under the pattern, each without duplicates. New lists enter the
        /// dictionaries only after they have been filled.
        /// </summary>
        public void AddMapping(CGroup cGroup, CPattern cPattern)
        {
            lock (_sycLock)
            {
                var alreadyKnownMatchingGroup = (from c in _groupPatternMap.Keys
                                                 where c.Name.Equals(cGroup.Name)
                                                 select c).FirstOrDefault();
                var sameGroupInstance = alreadyKnownMatchingGroup ?? cGroup;

                var groupPatternMapValue = _groupPatternMap.ContainsKey(sameGroupInstance) ? _groupPatternMap[sameGroupInstance] : new List<CPattern>();
                if (!groupPatternMapValue.Contains(cPattern))
                {
                    groupPatternMapValue.Add(cPattern);
                }
                if (!_groupPatternMap.ContainsKey(sameGroupInstance))
                {
                    _groupPatternMap.Add(sameGroupInstance, groupPatternMapValue);
                }

                var patternGroupMapValue = _patternGroupMap.ContainsKey(cPattern) ? _patternGroupMap[cPattern] : new List<CGroup>();
                if (!patternGroupMapValue.Contains(sameGroupInstance))
                {
                    patternGroupMapValue.Add(sameGroupInstance);
                }
                if (!_patternGroupMap.ContainsKey(cPattern))
                {
                    _patternGroupMap.Add(cPattern, patternGroupMapValue);
                }
            }
        }

        /// <summary>
        /// Works on a copy of the list from GetGroupsForPattern, because RemoveMapping shrinks that
        /// list.
        /// </summary>
        public void RemoveMapping(CPattern pattern)
        {
            var groups = GetGroupsForPattern(pattern).ToList();
            foreach (var cGroup in groups)
            {
                RemoveMapping(cGroup, pattern);
            }
        }

        /// <summary>
        /// Looks up cGroup as given, not by name. When either list becomes empty its key is
        /// removed, so a group or pattern with no mappings disappears from the index.
        /// </summary>
        public void RemoveMapping(CGroup cGroup, CPattern cPattern)
        {
            lock (_sycLock)
            {
                var groupPatternMapValue = _groupPatternMap.ContainsKey(cGroup) ? _groupPatternMap[cGroup] : new List<CPattern>();
                if (groupPatternMapValue.Contains(cPattern))
                {
                    groupPatternMapValue.Remove(cPattern);
                }
                if (groupPatternMapValue.Count == 0)
                {
                    _groupPatternMap.Remove(cGroup);
                }

                var patternGroupMapValue = _patternGroupMap.ContainsKey(cPattern) ? _patternGroupMap[cPattern] : new List<CGroup>();
                if (patternGroupMapValue.Contains(cGroup))
                {
                    patternGroupMapValue.Remove(cGroup);
                }
                if (patternGroupMapValue.Count == 0)
                {
                    _patternGroupMap.Remove(cPattern);
                }

            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, and the lock is released once it is
        /// returned; an unknown pattern gets a new empty list.
        /// </summary>
        public IEnumerable<CGroup> GetGroupsForPattern(CPattern pattern)
        {
            lock (_sycLock)
            {
                return _patternGroupMap.ContainsKey(pattern) ? _patternGroupMap[pattern] : new List<CGroup>();
            }
        }

        /// <summary>
        /// Also returns the stored list itself; an unknown name gives a new empty list.
        /// </summary>
        public List<CPattern> GetPatternsForGroup(CGroup cGroup)
        {
            lock (_sycLock)
            {
                // Found by name, as AddMapping keys it, so every group of a name gets its patterns.
                var sameGroupInstance = GetGroupByName(cGroup.Name) ?? cGroup;
                return _groupPatternMap.ContainsKey(sameGroupInstance) ? _groupPatternMap[sameGroupInstance] : new List<CPattern>();
            }
        }

        /// <summary>
        /// For every group in the sequence, maps each pattern whose Id is in that group's
        /// PatternIds, then repeats for its child groups. A group reached both directly and as a
        /// child is processed twice, and AddMapping's duplicate checks keep the result free of
        /// repeats.
        /// </summary>
        public void ApplyGroupMappingsFromIds(IEnumerable<CPattern> patterns)
        {
            var allGroups = patterns.OfType<CGroup>().ToList();
            foreach (var cGroup in allGroups)
            {
                ApplyGroupMappingsFromIds(patterns, cGroup);
            }
        }

        /// <summary>
        /// Scans every pattern for each group, so the cost grows with the number of groups times
        /// the number of patterns.
        /// </summary>
        private void ApplyGroupMappingsFromIds(IEnumerable<CPattern> patterns, CGroup cGroup)
        {
            var patternIds = cGroup.PatternIds;
            foreach (var pattern in patterns)
            {
                if (patternIds.Contains(pattern.Id))
                {
                    AddMapping(cGroup, pattern);
                }
            }
            if (cGroup.ChildGroups == null)
            {
                return;
            }
            foreach (var childGroup in cGroup.ChildGroups)
            {
                ApplyGroupMappingsFromIds(patterns, childGroup); 
            }
        }

        /// <summary>
        /// Re-adds every pair from the other mapping through AddMapping, so its groups are folded
        /// into same-named groups here.
        /// </summary>
        public void Merge(GroupPatternMapping otherGroupPatternMapping)
        {
            foreach (var group in otherGroupPatternMapping._groupPatternMap)
            {
                foreach (var pattern in group.Value)
                {
                    AddMapping(group.Key, pattern);
                }
            }
        }

        /// <summary>
        /// Updates the index and both groups' Patterns and PatternIds lists by hand, because it
        /// bypasses the Patterns setter. The old group is looked up by instance, and the new
        /// group's Patterns is changed only when that list exists.
        /// </summary>
        public void MovePatternToNewGroup(CPattern pattern, CGroup oldGroup, CGroup newGroup)
        {
            if(pattern.Id == 634299976417089043)
            {
                System.Console.WriteLine();
            }

            RemoveMapping(oldGroup, pattern);
            if (oldGroup.Patterns != null)
            {
                oldGroup.Patterns.Remove(pattern);
            }
            oldGroup.PatternIds.Remove(pattern.Id);
            AddMapping(newGroup, pattern);
            newGroup.Patterns?.Add(pattern);
            newGroup.PatternIds.Add(pattern.Id);
        }

        /// <summary>
        /// Returns the first key whose Name equals name, or null. It takes no lock itself;
        /// GetPatternsForGroup calls it while holding the lock.
        /// </summary>
        public CGroup GetGroupByName(string name)
        {
            return (from c in _groupPatternMap.Keys
                    where c.Name.Equals(name)
                    select c).FirstOrDefault();
        }
    }
}
