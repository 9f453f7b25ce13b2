using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ChuckCore.Collections;
using ChuckCore.Helpers;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Patterns;
using ChuckCore.Model.Results;
using ChuckCore.Patterns;
using Microsoft.Win32;
using Xunit;

namespace ChuckCore.Tests
{
    // The lists, paths, patterns and groups the engine's jobs are built on.
    public class ModelTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "chuckmodel" + Guid.NewGuid().ToString("N")).ToLowerInvariant();

        public ModelTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SynchronizedListContainsWhatItHolds()
        {
            var list = new SynchronizedList<object>();
            var state = new ComputerState(null);
            list.Add(state);
            list.Add(state);
            // Added twice and removed once, so one copy stays.
            list.Remove(state);
            // 1 and 1L have the same hash code but are not equal.
            list.Add(1);

            Assert.True(list.Contains(state));
            Assert.False(list.Contains(1L));
        }

        [Fact]
        public void PerformanceDataHiveIsKnownByItsRegistryName()
        {
            Assert.Equal("HKEY_PERFORMANCE_DATA", RegistryHives.GetRegistryHiveName(Registry.PerformanceData));
            Assert.True(RegistryHives.StringIsRegistyKey(@"HKEY_PERFORMANCE_DATA\Counters"));
        }

        [Fact]
        public void RemovedCategoryLeavesNoLinkBehind()
        {
            var category = new CCategoryPattern("browsers", null);
            var directory = new CDirectoryPattern("cache", new List<CDiskPattern>(), new List<string>(), category);
            var registry = new CRegistryPattern("history", new CRegistryKeyRegex(RegistryHiveTypes.HKEY_CURRENT_USER, @"Software\Browser")) { Category = category };

            // With the category link removed, CategoryId is long.MinValue.
            directory.RemoveReferences(category);
            registry.RemoveReferences(category);

            Assert.Equal(long.MinValue, directory.CategoryId);
            Assert.Equal(long.MinValue, registry.CategoryId);
            // The removed category's id no longer white- or blacklists the pattern.
            Assert.False(directory.IsWhitelisted(new[] { category.Id }));
            Assert.False(directory.IsBlacklisted(new Dictionary<long, bool> { { category.Id, true } }));
            Assert.False(registry.IsWhitelisted(new[] { category.Id }));
        }

        [Fact]
        public void PatternIsRemovedFromAllItsGroups()
        {
            var pattern = new CCategoryPattern("browsers", null);
            var mapping = new GroupPatternMapping();
            // One pattern in two groups; RemoveMapping must drop it from both.
            mapping.AddMapping(new[] { new CGroup("backup", null), new CGroup("delete", null) }, pattern);

            mapping.RemoveMapping(pattern);

            Assert.Empty(mapping.GetGroupsForPattern(pattern));
        }

        [Fact]
        public void TruncatedResultTreeKeepsOnlyTheGroupsStates()
        {
            var group = new CGroup("delete", null);
            var inGroup = new ComputerState(null);
            var elsewhere = new ComputerState(null);
            group.States.Add(inGroup);
            var browsers = new ResultCategory(new CCategoryPattern("browsers", null));
            browsers.AddChildState(inGroup);
            browsers.AddChildState(elsewhere);
            var system = new ResultCategory(new CCategoryPattern("system", null));
            system.AddChildState(elsewhere);
            var root = new ResultCategory(new CCategoryPattern("root", null));
            root.AddChildCategory(browsers);
            root.AddChildCategory(system);

            // system held only a state outside the group and goes; browsers keeps only inGroup.
            root.TruncateForGroup(group);

            Assert.Equal(new[] { browsers }, root.Categories);
            Assert.Equal(new AbstractState[] { inGroup }, browsers.States);
        }

        [Fact]
        public void WildcardFolderSearchListsEachFolderOnce()
        {
            var profiles = Directory.CreateDirectory(Path.Combine(_dir, "profiles"));
            Directory.CreateDirectory(Path.Combine(profiles.FullName, "anna", "cache"));
            // The part of the search that takes in a folder part ending in '*'; FindFiles itself
            // needs a drive-rooted path.
            var subdirs = typeof(FileFinder).GetMethod("GetAllSubdirsRecursion", BindingFlags.NonPublic | BindingFlags.Instance);

            var found = ((IEnumerable<DirectoryInfo>)subdirs.Invoke(new FileFinder(60000), new object[] { profiles, "*" })).Select(dir => dir.FullName);

            // OrderBy because the search returns folders in no fixed order.
            Assert.Equal(new[] { "anna", Path.Combine("anna", "cache") }.Select(dir => Path.Combine(profiles.FullName, dir)), found.OrderBy(dir => dir));
        }

        [Fact]
        public void GroupsWithoutChildGroupsAnswerTreeQueries()
        {
            Assert.False(new CGroup { Id = 1 }.HasChildInTree(new CGroup { Id = 2 }));
        }

        [Fact]
        public void StatesMoveBetweenTwoGroupsBothWaysAtOnce()
        {
            var first = new CGroup("first", null);
            var second = new CGroup("second", null);
            // Both threads start moving at the same moment.
            var start = new Barrier(2);
            Func<CGroup, CGroup, Thread> mover = (from, to) => new Thread(() =>
            {
                var state = new ComputerState(null);
                start.SignalAndWait();
                // Each thread moves its own state, so the contention is only on the two groups,
                // taken in opposite order. A hang shows as a failed Join after 20 seconds.
                for (var i = 0; i < 2000000; i++)
                {
                    CGroup.MoveStateToNewGroup(state, from, to);
                }
            }) { IsBackground = true };
            var forth = mover(first, second);
            var back = mover(second, first);

            forth.Start();
            back.Start();

            Assert.True(forth.Join(TimeSpan.FromSeconds(20)));
            Assert.True(back.Join(TimeSpan.FromSeconds(20)));
        }
    }
}
