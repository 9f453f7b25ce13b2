using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AbLogger;
using AbWpfRegistration;
using ChuckCore.LoadSave;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Patterns;
using Microsoft.Win32;
using WashAndGo.Api;
using WashAndGo.Api.Results.ResultTree;
using Xunit;

public class ApiTests : IDisposable
{
    private const long APP_FOUND = 9001;
    private const long APP_EMPTY = 9002;
    private static readonly ErrorHandler Log = new ErrorHandler(log4net.LogManager.GetLogger("test"), null, "test", 1f, default(LicenseKeyType), null);
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own registry key,
    /// description file, ignored-list folder and backup folder; nothing leaks between tests.
    /// </summary>
    private readonly string _appName = "ApiTest" + Guid.NewGuid().ToString("N");
    private readonly string _keyPath;
    // DotNetZipBackup stores folders in lower case, so the test folder is lower case.
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "apitest_" + Guid.NewGuid().ToString("N"));

    public ApiTests()
    {
        _keyPath = @"Software\" + _appName;
        Directory.CreateDirectory(_folder);
        // Backups and protocols go to the per-test folder that Dispose deletes. That is why
        // FormPath below finds exactly one protocol.
        Backup.DefaultBackupFolder = _folder;
        // Under Mono the engine cannot scan drives, so the search finds registry traces: the values
        // of two keys under the test application's key, which the clean unsets.
        using (var key = Registry.CurrentUser.CreateSubKey(_keyPath + @"\Traces"))
        {
            key.CreateSubKey("One").SetValue("Url", "http://one");
            key.CreateSubKey("Two").SetValue("Url", "http://two");
        }
        var search = new CCategoryPattern { Name = "SEARCH", Id = 9000, ChildCategories = new List<CCategoryPattern>() };
        // The name holds two texts split by '|'. The search test expects GetDisplayName(true) to
        // give the second one.
        var software = new CCategoryPattern { Name = "Test software|Testprogramm", Id = 9010, ChildCategories = new List<CCategoryPattern>() };
        var found = new CCategoryPattern { Name = "Found", Id = APP_FOUND, ChildCategories = new List<CCategoryPattern>() };
        var empty = new CCategoryPattern { Name = "Empty", Id = APP_EMPTY, ChildCategories = new List<CCategoryPattern>() };
        search.ChildCategories.Add(software);
        software.ChildCategories.AddRange(new[] { found, empty });
        // Matches every value of every subkey of Traces. With the subkeys One and Two this gives
        // the two traces the tests count.
        var traces = new CRegistryPattern { Name = "traces", Id = 9100, RegistryKeyRegex = new CRegistryKeyRegex(RegistryHiveTypes.HKEY_CURRENT_USER, _keyPath + @"\Traces\*"), RegistryValueName = "*", IsRegistryValue = true };
        traces.Category = found;
        var unset = new CRegistryDataPattern { Name = "unset", Id = 9102, DataType = RegistryValueKind.String, DataToBeCheckedFor = "", InvertSearch = true, ReqiredStateIdsBeforeExecuting = new List<long> { 9100 } };
        unset.ParentRegistryKey = traces;
        // Points at a key that is never created, so the Empty application finds nothing and
        // RemoveIdsNotFound drops it.
        var nothing = new CRegistryPattern { Name = "nothing", Id = 9101, RegistryKeyRegex = new CRegistryKeyRegex(RegistryHiveTypes.HKEY_CURRENT_USER, _keyPath + @"\Missing"), RegistryValueName = "" };
        nothing.Category = empty;
        // Laid out as the shipped file: under each clean name a DELETE group first, the one used
        // after a backup listing no patterns, then the CHANGE_REGISTRY_VALUES group.
        var groups = new List<CPattern>();
        // The position decides the id and the action. Index 0 is BACKUP; indexes 1-2 are DELETE,
        // and index 1 is the one with no patterns; indexes 3-4 change registry values. Reordering
        // or adding a name shifts all of these.
        foreach (var name in new[] { "BACKUP", "DELETE", "DELETE_WITHOUT_BACKUP", "DELETE", "DELETE_WITHOUT_BACKUP" })
        {
            var group = new CGroup { Name = name, Id = 9200 + groups.Count, ChildGroups = new List<CGroup>() };
            group.GroupAction = name == "BACKUP" ? ChuckCore.Model.Enums.Action.BACKUP : groups.Count < 3 ? ChuckCore.Model.Enums.Action.DELETE : ChuckCore.Model.Enums.Action.CHANGE_REGISTRY_VALUES;
            group.Patterns = groups.Count == 1 ? new List<CPattern>() : new List<CPattern> { traces, nothing, unset };
            groups.Add(group);
        }
        using (var stream = File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _appName + ".xml")))
        {
            // The category tree and the patterns come first, then the groups, which refer to the
            // patterns by the same objects.
            DescriptionFileLoader.CreateSerializer().Serialize(stream, new List<CPattern> { search, traces, nothing, unset }.Concat(groups).ToList());
        }
    }

    public void Dispose()
    {
        // Passing false means no throw when the key is already gone. SearchThatFindsNothing
        // removes only Traces, and the rest of the key still needs deleting here.
        Registry.CurrentUser.DeleteSubKeyTree(_keyPath, false);
        File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _appName + ".xml"));
        // This folder exists only after a test has marked an application as ignored by the
        // cleaner.
        string ignoredFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _appName);
        if (Directory.Exists(ignoredFolder))
        {
            Directory.Delete(ignoredFolder, true);
        }
        Directory.Delete(_folder, true);
    }

    private static void Wait(Action<EventHandler> subscribe, Action start)
    {
        var done = new ManualResetEvent(false);
        // The handler is attached before start, so a Finished raised at once is not missed. The
        // restore test calls this three times on one object, which adds a handler each time; the
        // earlier handlers only set their finished events again.
        subscribe((sender, e) => done.Set());
        start();
        // A one-minute limit makes a run that never finishes fail instead of hanging.
        Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
    }

    private Search RunSearch()
    {
        var search = new Search(Log, _appName, new object(), false);
        Wait(handler => search.Finished += handler, search.Start);
        return search;
    }

    // The scan finds no files under Mono, so files are put into the backup group as a scan would.
    private string AddToBackup(Search search, string name)
    {
        string file = Path.Combine(_folder, name);
        File.WriteAllText(file, name);
        // The file goes straight into the BACKUP group's states, so the backup holds a file
        // besides the registry values.
        search.Performer.Patterns.OfType<CGroup>().Single(group => group.Name == "BACKUP").States.Add(new FileState(new FileInfo(file), null, null, null, false));
        return file;
    }

    private string TraceValue(string key)
    {
        using (var traces = Registry.CurrentUser.OpenSubKey(_keyPath + @"\Traces\" + key))
        {
            // Gives null once the clean has unset the value; the key itself must still exist.
            return (string)traces.GetValue("Url");
        }
    }

    [Fact]
    public void SearchReportsTheTracesUnderSearch()
    {
        var search = RunSearch();

        var software = search.ResultsTree.GetChildNodeWithName("SEARCH").ChildNodes.Single();
        Assert.Equal("Testprogramm", software.GetDisplayName(true));
        var application = software.ChildNodes.Single();
        Assert.Equal(ResultTreeNodeType.Application, application.TreeNodeType);
        Assert.Equal(2, application.GetAllSubnodesOfType(ResultTreeNodeType.RegistryKeyData).Count());
        Assert.Equal(2, search.NumberOfTraces);
        // Of {9001, 9002, 1}, only 9001 found traces, so only it is kept.
        Assert.Equal(new List<long> { APP_FOUND }, search.RemoveIdsNotFound(new List<long> { APP_FOUND, APP_EMPTY, 1 }));
    }

    [Fact]
    public void IgnoredByCleanerLastsBeyondItsTree()
    {
        // The mark is set on a separate catalogue. The next search must still see it, through
        // IgnoredByCleaner.txt.
        Search.GetAllApplicationsInDictionary(Search.GetAllSoftwares(_appName, Log))[APP_FOUND].IgnoredByCleaner = true;

        var search = RunSearch();

        Assert.True(Search.GetAllApplicationsInDictionary(search.ResultsTree)[APP_FOUND].IgnoredByCleaner);
        Assert.False(Search.GetAllApplicationsInDictionary(Search.GetAllSoftwares(_appName, Log))[APP_EMPTY].IgnoredByCleaner);
        // An application ignored by the cleaner adds nothing to delete or change.
        Assert.Equal(0, search.NumberOfFilesAndDirsAndRegisryKeysToBeDeletedOrChanged);
        string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _appName, "IgnoredByCleaner.txt");
        Assert.Contains(APP_FOUND.ToString(), File.ReadAllLines(file));
    }

    [Fact]
    public void BackupThenCleanSavesATextProtocolThatFormPathLists()
    {
        var search = RunSearch();
        var backup = search.CreateBackup();
        Wait(handler => backup.Finished += handler, backup.Start);
        var cleaner = backup.CreateClean(Shredder.Shredder.DeleteMethods.Unknown, ProtocolsType.Text_Protocol, false);
        Wait(handler => cleaner.Finished += handler, cleaner.Start);
        cleaner.CreateCleanProtocol().Save();

        Assert.Null(TraceValue("One"));
        Assert.Null(TraceValue("Two"));
        Assert.Equal(2, cleaner.TracesToBeDeletedCount);
        Assert.Equal(2, cleaner.CreateCleanProtocol().TracesCount);
        Assert.Equal("Found", cleaner.CreateCleanProtocol().Lines[0]);
        // Either trace line may hold key One, so both lines are checked together, ignoring case.
        Assert.Contains(@"\traces\one|url", (cleaner.CreateCleanProtocol().Lines[1] + cleaner.CreateCleanProtocol().Lines[2]).ToLowerInvariant());
        // The values are unset now, so a fresh search finds no traces.
        Assert.Equal(0, RunSearch().NumberOfTraces);
        Assert.True(File.Exists(backup.BackupFile.LocalPath + ".txt.zip"));
        var protocol = CleanProtocol.FormPath(new Uri(_folder)).Single();
        Assert.True(protocol.HasBackup);
        Assert.Equal(backup.BackupFile.LocalPath + ".txt.zip", protocol.PdfFile);
        Assert.True(DateTime.Now - protocol.Time < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public void CleanWithoutBackupUnsetsTheValuesAndListsThem()
    {
        var search = RunSearch();
        var cleaner = search.CreateClean(Shredder.Shredder.DeleteMethods.Unknown, ProtocolsType.Text_Protocol, false);
        Wait(handler => cleaner.Finished += handler, cleaner.Start);

        Assert.Null(TraceValue("One"));
        Assert.Null(TraceValue("Two"));
        Assert.Equal(2, cleaner.CreateCleanProtocol().TracesCount);
    }

    [Fact]
    public void RestorePutsTheRegistryValuesAndFilesBackOnlyWithTheRightPassword()
    {
        var search = RunSearch();
        string file = AddToBackup(search, "trace.txt");
        var backup = search.CreateBackup();
        backup.UserDefinedPassword = "secret";
        Wait(handler => backup.Finished += handler, backup.Start);
        var cleaner = backup.CreateClean(Shredder.Shredder.DeleteMethods.Unknown, ProtocolsType.No_Protocol, false);
        Wait(handler => cleaner.Finished += handler, cleaner.Start);
        File.Delete(file);
        var protocol = cleaner.CreateCleanProtocol();
        var restore = protocol.Restore();

        bool badPassword = false;
        restore.BadPassword += (sender, e) => badPassword = true;
        // A wrong password must leave both the file and the registry values as the clean left
        // them.
        restore.UserDefinedPassword = "wrong";
        Wait(handler => restore.Finished += handler, restore.Start);
        Assert.True(badPassword && restore.IsBadPasswordOrException);
        Assert.False(File.Exists(file));
        Assert.Null(TraceValue("One"));

        // The same restore object is started again with the right password.
        restore.UserDefinedPassword = "secret";
        Wait(handler => restore.Finished += handler, restore.Start);
        Assert.False(restore.IsBadPasswordOrException);
        Assert.True(restore.RegistryDone);
        Assert.Equal("http://one", TraceValue("One"));
        Assert.Equal("http://two", TraceValue("Two"));
        Assert.Equal("trace.txt", File.ReadAllText(file));

        restore.RestorePath = new Uri(Path.Combine(_folder, "elsewhere"));
        Wait(handler => restore.Finished += handler, restore.Start);
        // The expected path is the target folder joined as text with the file's whole original
        // path, e.g. "/tmp/apitest_x/elsewhere" + "/tmp/apitest_x/trace.txt".
        Assert.Equal("trace.txt", File.ReadAllText(Path.Combine(_folder, "elsewhere") + file));

        protocol.DeleteBackup();
        Assert.False(protocol.HasBackup);
    }

    [Fact]
    public void CancelledBackupReturnsAndRaisesFinished()
    {
        var search = RunSearch();
        AddToBackup(search, "a.txt");
        AddToBackup(search, "b.txt");
        var backup = search.CreateBackup();
        // Cancelling on the first status change; the test passes only if Finished is still raised
        // within the minute.
        backup.StatusChanged += (sender, e) => backup.Cancel();

        Wait(handler => backup.Finished += handler, backup.Start);
    }

    [Fact]
    public void SearchThatFindsNothingStillGivesSearch()
    {
        Registry.CurrentUser.DeleteSubKeyTree(_keyPath + @"\Traces");

        Assert.Empty(RunSearch().ResultsTree.GetChildNodeWithName("SEARCH").ChildNodes);
    }

    [Fact]
    public void ShippedCatalogueHoldsEveryApplicationTheProgramNames()
    {
        // Reads the shipped catalogue, not the test's description file.
        var catalogue = Search.GetAllSoftwares("WashAndGo", Log);
        var applications = Search.GetAllApplicationsInDictionary(catalogue);

        Assert.Equal("SEARCH", catalogue.ChildNodes.First().GetDisplayName(false));
        var ids = ApplicationIdHepler.ChromeIds().Concat(ApplicationIdHepler.InternetExplorerIds()).Concat(ApplicationIdHepler.FirefoxIds())
            .Concat(ApplicationIdHepler.OperaIds()).Concat(ApplicationIdHepler.SafariIds()).Concat(ApplicationIdHepler.OutlookIds())
            .Concat(ApplicationIdHepler.InternetThunderbirdIds()).Concat(ApplicationIdHepler.WinMailIds()).Concat(ApplicationIdHepler.OutlookExpressIds())
            .Concat(new[] { 634330213872374807, 634263710574893307 });
        Assert.All(ids, id => Assert.True(applications.ContainsKey(id), id.ToString()));
        Assert.Single(ApplicationIdHepler.GetSilverlightCookies(Log));
    }
}
