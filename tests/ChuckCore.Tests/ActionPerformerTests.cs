using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using AbLogger;
using AbWpfRegistration;
using ChuckCore.LoadSave;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;
using ChuckCore.Perform.Sqlite;
using ChuckCore.Perform.StateFactories;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Tests
{
    // The drive scan reads drives as "c:\" roots through FileFinder, which Mono cannot map, so the
    // file jobs get their file states put into the loaded groups as a scan would, and run through
    // ExecuteGroupWithName as the program calls them after a scan.
    public class ActionPerformerTests : IDisposable
    {
        /// <summary>
        /// One logger shared by every test; the performers and the SQLite helper all write to it.
        /// </summary>
        private static readonly ErrorHandler Log = new ErrorHandler(log4net.LogManager.GetLogger("test"), null, "test", 1f, default(LicenseKeyType), null);
        // Lower case: the backup looks files up by their lower-cased path.
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "chuckcore" + Guid.NewGuid().ToString("N")).ToLowerInvariant();

        public ActionPerformerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Always writes the same file name, so each call replaces the description file left by the
        /// one before.
        /// </summary>
        private string Save(params CPattern[] patterns)
        {
            var path = Path.Combine(_dir, "patterns.xml");
            using (var stream = File.Create(path))
            {
                DescriptionFileLoader.CreateSerializer().Serialize(stream, patterns.ToList());
            }
            return path;
        }

        /// <summary>
        /// The performer reads the patterns back from the file, so its groups and patterns are new
        /// objects, not the ones passed in. Test code must look them up through performer.Patterns.
        /// </summary>
        private ActionPerformer Load(params CPattern[] patterns)
        {
            var performer = new ActionPerformer(Log, Save(patterns), "test") { InvokeEventsSynchronus = true };
            // The groups run on the results of a scan.
            performer.Execute(new object());
            return performer;
        }

        private string MakeFile(string name, string content = "x")
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// afterSuccess is the group the states of handled items move to. Tests that check no move
        /// pass null.
        /// </summary>
        private static CGroup Group(string name, Action action, CGroup afterSuccess, params CPattern[] patterns)
        {
            var group = new CGroup(name, null) { GroupAction = action, MoveToGroupAfterSuccess = afterSuccess };
            foreach (var pattern in patterns)
            {
                group.AddPattern(pattern);
            }
            return group;
        }

        /// <summary>
        /// Single throws when no group or more than one group has the name.
        /// </summary>
        private static CGroup Named(ActionPerformer performer, string name)
        {
            return performer.Patterns.OfType<CGroup>().Single(group => group.Name == name);
        }

        /// <summary>
        /// Single needs exactly one file pattern in the loaded description. Tests with two file
        /// patterns build their states themselves.
        /// </summary>
        private static FileState AddFileState(ActionPerformer performer, string group, string path, bool deletePrevented = false)
        {
            var state = new FileState(new FileInfo(path), null, null, performer.Patterns.OfType<CFilePattern>().Single(), deletePrevented);
            Named(performer, group).States.Add(state);
            return state;
        }

        [Fact]
        public void DeleteGroupRemovesItsFilesAndMovesThemToTheSuccessGroup()
        {
            var deleted = new CGroup("deleted", null);
            var filePattern = new CFilePattern("tmp", new List<CDirectoryPattern>(), new List<string> { "*.tmp" });
            var performer = Load(Group("delete", Action.DELETE, deleted, filePattern), deleted, filePattern);
            var file = MakeFile("a.tmp");
            var prevented = MakeFile("b.tmp");
            // c.txt matches no pattern and gets no state, so it shows the delete touches only the
            // states in the group.
            var other = MakeFile("c.txt");
            AddFileState(performer, "delete", file);
            // A state marked delete-prevented keeps its file and stays in the delete group.
            AddFileState(performer, "delete", prevented, true);

            performer.ExecuteGroupWithName(new object(), "delete");

            Assert.False(File.Exists(file));
            Assert.True(File.Exists(prevented));
            Assert.True(File.Exists(other));
            // Only the deleted file's state moves to the success group.
            Assert.Equal(file, ((FileState)Named(performer, "deleted").States.Single()).GetName());
            Assert.Equal(prevented, ((FileState)Named(performer, "delete").States.Single()).GetName());
        }

        [Fact]
        public void DeleteGroupShredsWithTheChosenMethodAndSparesFilesWhoseContentIsRewritten()
        {
            var deleted = new CGroup("deleted", null);
            var tmpPattern = new CFilePattern("tmp", new List<CDirectoryPattern>(), new List<string> { "*.tmp" });
            var txtPattern = new CFilePattern("txt", new List<CDirectoryPattern>(), new List<string> { "*.txt" });
            var contentPattern = new CFileContentPattern("secret", txtPattern, "secret", "", false, Action.REPLACE_REGEXES, 0, RegexFileInterpreterType.REGULAR_EXPRESSION);
            var performer = Load(Group("delete", Action.DELETE, deleted, tmpPattern, txtPattern), deleted, tmpPattern, txtPattern, contentPattern);
            var shredded = MakeFile("a.tmp");
            // b.txt also carries a content state, so the delete leaves the file for the rewrite.
            var rewritten = MakeFile("b.txt", "secret");
            var group = Named(performer, "delete");
            // First and Last pick tmp and txt by the order they were passed to Load, which the
            // loaded list must keep.
            group.States.Add(new FileState(new FileInfo(shredded), null, null, performer.Patterns.OfType<CFilePattern>().First(), false));
            var txtState = new FileState(new FileInfo(rewritten), null, null, performer.Patterns.OfType<CFilePattern>().Last(), false);
            group.States.Add(txtState);
            group.States.Add(new FileContentState(performer.Patterns.OfType<CFileContentPattern>().Single(), txtState, 1, 6));

            performer.ExecuteGroupWithName(new object(), "delete", global::Shredder.Shredder.DeleteMethods.FAST);

            Assert.False(File.Exists(shredded));
            Assert.True(File.Exists(rewritten));
        }

        [Fact]
        public void BackupGroupZipsItsFilesAndMovesThemToTheSuccessGroup()
        {
            var saved = new CGroup("saved", null);
            var filePattern = new CFilePattern("tmp", new List<CDirectoryPattern>(), new List<string> { "*.tmp" });
            var performer = Load(Group("backup", Action.BACKUP, saved, filePattern), saved, filePattern);
            var backups = Directory.CreateDirectory(Path.Combine(_dir, "backups"));
            performer.BackupDestionationDirectory = backups;
            // 0, the default, lets only empty files into the archive.
            performer.MaxBackupFileSize = long.MaxValue;
            var file = MakeFile("a.tmp", "content");
            AddFileState(performer, "backup", file);

            performer.ExecuteGroupWithName(new object(), "backup");

            // The archive must be the only file in the backup folder. Zip entry names use '/' as
            // separator, hence the match on "/a.tmp".
            using (var zip = ZipFile.Read(backups.GetFiles().Single().FullName))
            {
                Assert.Contains(zip.Entries, entry => entry.FileName.EndsWith("/a.tmp"));
            }
            // The backup leaves the original file in place.
            Assert.True(File.Exists(file));
            Assert.Single(Named(performer, "saved").States);
        }

        [Fact]
        public void DeleteGroupRunsAfterABackupThatCouldNotStart()
        {
            var filePattern = new CFilePattern("tmp", new List<CDirectoryPattern>(), new List<string> { "*.tmp" });
            var performer = Load(Group("backup", Action.BACKUP, null, filePattern), Group("delete", Action.DELETE, null, filePattern), filePattern);
            // The folder is never created.
            performer.BackupDestionationDirectory = new DirectoryInfo(Path.Combine(_dir, "missing"));
            var file = MakeFile("a.tmp");
            AddFileState(performer, "backup", file);
            AddFileState(performer, "delete", file);

            // The missing folder makes the backup throw before it starts.
            Assert.Throws<ArgumentException>(() => performer.ExecuteGroupWithName(new object(), "backup"));
            // The delete runs on another thread with a 10-second limit, so a delete held up by the
            // failed backup fails the test instead of hanging it.
            var delete = System.Threading.Tasks.Task.Run(() => performer.ExecuteGroupWithName(new object(), "delete"));

            Assert.True(delete.Wait(TimeSpan.FromSeconds(10)));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void BackupAbortedWhileSavingReturns()
        {
            var filePattern = new CFilePattern("tmp", new List<CDirectoryPattern>(), new List<string> { "*.tmp" });
            var performer = Load(Group("backup", Action.BACKUP, null, filePattern), filePattern);
            performer.BackupDestionationDirectory = Directory.CreateDirectory(Path.Combine(_dir, "backups"));
            performer.MaxBackupFileSize = long.MaxValue;
            // 1 << 20 = 1,048,576 characters give the archive content to compress, so Compressing
            // is raised.
            AddFileState(performer, "backup", MakeFile("a.tmp", new string('x', 1 << 20)));
            // Aborts from inside the Compressing handler, while the archive is being saved.
            performer.Compressing += (sender, e) => performer.Abort();

            var backup = System.Threading.Tasks.Task.Run(() => performer.ExecuteGroupWithName(new object(), "backup"));

            // Passes only if the aborted backup returns within 10 seconds.
            Assert.True(backup.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void FileContentGroupRewritesTheMatchingContent()
        {
            var filePattern = new CFilePattern("txt", new List<CDirectoryPattern>(), new List<string> { "*.txt" });
            var contentPattern = new CFileContentPattern("secret", filePattern, @"secret\d+", "xxx", false, Action.REPLACE_REGEXES, 0, RegexFileInterpreterType.REGULAR_EXPRESSION);
            var performer = Load(Group("rewrite", Action.REPLACE_REGEXES, null, contentPattern), filePattern, contentPattern);
            var file = MakeFile("a.txt", "user secret42 end");
            // The file state is marked delete-prevented, yet the rewrite still goes ahead.
            var fileState = new FileState(new FileInfo(file), null, null, performer.Patterns.OfType<CFilePattern>().Single(), true);
            var loadedContentPattern = performer.Patterns.OfType<CFileContentPattern>().Single();
            // The content state must hang off the same loaded file pattern the file state uses.
            Assert.Same(fileState.FilePattern, loadedContentPattern.ParentFilePattern);
            Named(performer, "rewrite").States.Add(new FileContentState(loadedContentPattern, fileState, 1, 8));

            performer.ExecuteGroupWithName(new object(), "rewrite");

            // secret\d+ matches "secret42", which becomes "xxx".
            Assert.Equal("user xxx end", File.ReadAllText(file));
        }

        [Fact]
        public void RegistryGroupChangesTheValueTheScanFound()
        {
            // A fresh random subkey per run keeps runs apart; the finally block removes the whole
            // tree.
            var keyPath = @"Software\ChuckCoreTest\" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue("Setting", "old");
            }
            try
            {
                var category = new CCategoryPattern("app", null);
                var keyPattern = new CRegistryPattern("key", new CRegistryKeyRegex(RegistryHiveTypes.HKEY_CURRENT_USER, keyPath), "Setting") { Category = category };
                var dataPattern = new CRegistryDataPattern("data", keyPattern, RegistryValueKind.String, Action.CHANGE_REGISTRY_VALUES, "old", "new", false, false, null, null);
                var patterns = new CPattern[] { Group("registry", Action.CHANGE_REGISTRY_VALUES, null, keyPattern, dataPattern), category, keyPattern, dataPattern };
                // A scan the user aborts as its last step ends runs no groups, even automatically.
                var aborted = new ActionPerformer(Log, Save(patterns), "test", true) { InvokeEventsSynchronus = true };
                aborted.ActionFinished += step =>
                {
                    // Aborts when the registry data scan, the last step, finishes.
                    if (step == ActionStep.SCANNING_FOR_REGISTRY_DATA) aborted.Abort();
                };
                aborted.Execute(new object());
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    Assert.Equal("old", key.GetValue("Setting"));
                }

                // Load writes the same patterns again and scans without aborting.
                var performer = Load(patterns);
                // The second scan finds the value once.
                Assert.Single(Named(performer, "registry").States.OfType<RegistryDataState>());
                performer.ExecuteGroupWithName(new object(), "registry");

                using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    Assert.Equal("new", key.GetValue("Setting"));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyPath);
            }
        }

        [Fact]
        public void ShippedMailPatternsEmptyTheChosenThunderbirdBoxes()
        {
            // Roaming ApplicationData is $XDG_CONFIG_HOME under Mono; the mail cleaner joins its
            // Windows paths with '\', which are plain characters in file names here.
            var appData = Path.Combine(_dir, "cfg");
            Directory.CreateDirectory(appData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            var ini = "[Profile0]\nName=default\nIsRelative=1\nPath=Profiles/x.default\nDefault=1\n";
            var profiles = Path.Combine(appData, @"Thunderbird\Profiles.ini");
            // Two copies: one under the config folder and one whose name holds '\' beside it. The
            // cleaner looks for the file in both places.
            File.WriteAllText(profiles, ini);
            File.WriteAllText(Path.Combine(_dir, @"cfg\Thunderbird\Profiles.ini"), ini);
            var box = Directory.CreateDirectory(Path.Combine(_dir, @"cfg\Thunderbird", @"Profiles\x.default\Mail\", "Local Folders")).FullName;
            // Each message starts with a "From " line and carries its own Message-ID.
            var mail = "From - Mon\nMessage-ID: <{0}@x>\nSubject: s\n\nbody\n";
            // Sent holds two messages; Junk and Trash hold one each.
            File.WriteAllText(Path.Combine(box, "Sent"), string.Format(mail, 1) + string.Format(mail, 2));
            File.WriteAllText(Path.Combine(box, "Junk"), string.Format(mail, 3));
            File.WriteAllText(Path.Combine(box, "Trash"), string.Format(mail, 4));
            // The description file shipped beside the test binaries, loaded with its own group
            // mapping.
            var shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WashAndGo.xml");
            var loader = new DescriptionFileLoader(shipped);
            var performer = new ActionPerformer(Log, loader.Patterns, loader.GroupPatternMapping, "WashAndGo") { InvokeEventsSynchronus = true };
            performer.Execute(new object());

            // The scan's file stage finds nothing under Mono, so profiles.ini is given to the content
            // scan as the file scan finds it, and its states go into the groups the mapping gives
            // them, as Execute puts them.
            var states = new List<FileContentState>();
            foreach (var pattern in performer.Patterns.OfType<CFileContentPattern>().Where(p => p.RegexType == RegexFileInterpreterType.EMAIL_THUNDERBIRD_CLEANER))
            {
                var file = new FileState(new FileInfo(profiles), null, null, pattern.ParentFilePattern, true) { IsFileContentPatternExisting = true };
                var factory = new FileContentStateFactory(pattern, new List<FileState> { file });
                factory.ExecuteScanForPattern();
                states.AddRange(factory.States);
            }
            // Single needs each mail pattern's file pattern to have exactly one parent directory,
            // whose category names the mail box kind.
            var categories = states.Select(state => ((CFileContentPattern)state.Pattern).ParentFilePattern.ParentDirectories.Single().Category).ToList();
            Assert.Equal(new[] { "Sent and junk e-mail|Gesendete und Junk-E-Mails", "Deleted e-mail|Gelöschte E-Mails" }, categories.Select(category => category.Name));
            // 3 = Sent's two messages plus Junk's one; 1 = Trash's one.
            Assert.Equal(new long[] { 3, 1 }, states.Select(state => state.NumberOfCountableEntries));
            // Every group with this name gets the states the mapping gives it.
            foreach (var group in performer.Patterns.OfType<CGroup>().Where(group => group.Name == "DELETE_WITHOUT_BACKUP"))
            {
                foreach (var state in states.Where(state => loader.GroupPatternMapping.GetPatternsForGroup(group).Contains(state.Pattern)))
                {
                    group.States.Add(state);
                }
            }

            // The trash category is left out of this clean.
            performer.ExecuteGroupWithName(new object(), "DELETE_WITHOUT_BACKUP", global::Shredder.Shredder.DeleteMethods.Unknown, new Dictionary<long, bool> { { categories[1].Id, true } });

            // The boxes are emptied to zero bytes, not deleted.
            Assert.Equal(0, new FileInfo(Path.Combine(box, "Sent")).Length);
            Assert.Equal(0, new FileInfo(Path.Combine(box, "Junk")).Length);
            Assert.NotEqual(0, new FileInfo(Path.Combine(box, "Trash")).Length);
            // The profile list the content scan read is left in place.
            Assert.True(File.Exists(profiles));
        }

        [Fact]
        public void ContentScanGoesOnPastAFileThatIsGone()
        {
            var filePattern = new CFilePattern("txt", new List<CDirectoryPattern>(), new List<string> { "*.txt" });
            var contentPattern = new CFileContentPattern("secret", filePattern, "secret", "", false, Action.REPLACE_REGEXES, 0, RegexFileInterpreterType.REGULAR_EXPRESSION);
            // This file is never created.
            var gone = new FileState(new FileInfo(Path.Combine(_dir, "gone.txt")), null, null, filePattern, false);
            var present = new FileState(new FileInfo(MakeFile("b.txt", "secret")), null, null, filePattern, false);
            var factory = new FileContentStateFactory(contentPattern, new List<FileState> { gone, present });

            factory.ExecuteScanForPattern();

            // The missing file yields no state, and the scan still reaches the file after it.
            Assert.Same(present, factory.States.Single().FileState);
        }

        [Fact]
        public void FailedSqliteChangeIsReportedToTheCaller()
        {
            // The helper logs through the engine's log.
            new ActionPerformer(Log, new List<CPattern>(), null, "test");
            using (var helper = new SqLiteHelper())
            {
                var connection = helper.OpenConnectionToFile(new FileInfo(Path.Combine(_dir, "history.sqlite")));
                helper.ExecuteNonQuery(new SQLiteCommand("CREATE TABLE urls (id INTEGER PRIMARY KEY)", connection));
                // The first row with id 1 goes in.
                helper.ExecuteNonQuery(new SQLiteCommand("INSERT INTO urls VALUES (1)", connection));

                // A second row with the same primary key breaks the constraint. The exception
                // reaches the caller instead of being swallowed.
                Assert.Throws<SQLiteException>(() => helper.ExecuteNonQuery(new SQLiteCommand("INSERT INTO urls VALUES (1)", connection)));
            }
        }

        [Fact]
        public void EveryHiveIsKnownByItsRegistryName()
        {
            Assert.Equal("HKEY_USERS", RegistryHives.GetRegistryHiveName(Registry.Users));
            // A hive name prefix marks a registry key; a file path is not one.
            Assert.True(RegistryHives.StringIsRegistyKey(@"HKEY_USERS\.DEFAULT"));
            Assert.False(RegistryHives.StringIsRegistyKey(@"C:\Users"));
        }

        [Fact]
        public void BrokenDescriptionFileIsRejected()
        {
            // Truncated XML; XmlSerializer reports malformed input as InvalidOperationException.
            var path = MakeFile("broken.xml", "<ArrayOfCPattern><CPattern");

            Assert.Throws<InvalidOperationException>(() => new ActionPerformer(Log, path, "test"));
        }
    }
}
