using System;
using System.IO;
using System.Linq;
using AbLogger;
using AbWpfRegistration;
using EmailCleaner;
using log4net;
using log4net.Appender;
using log4net.Config;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

// One class, so the tests that share the wrapper singleton and the Outlook store run one at a time.
public class EmailCleanerWrapperTests
{
    private static readonly EmailCleanerWrapper Wrapper = EmailCleanerWrapper.Instance;

    [Fact]
    public void ThunderbirdProfileIsCountedSizedAndCleaned()
    {
        // Roaming ApplicationData is $XDG_CONFIG_HOME under Mono. The code joins Windows paths with
        // '\', which are plain characters in file names here, so the files go where they point.
        var root = Path.Combine(Path.GetTempPath(), "tb" + Guid.NewGuid().ToString("N"));
        var appData = Path.Combine(root, "cfg");
        Directory.CreateDirectory(appData);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        var ini = "[General]\nStartWithLastProfile=1\n\n[Profile0]\nName=default\nIsRelative=1\nPath=Profiles/x.default\nDefault=1\n";
        File.WriteAllText(Path.Combine(appData, @"Thunderbird\Profiles.ini"), ini);   // installation check
        File.WriteAllText(Path.Combine(root, @"cfg\Thunderbird\Profiles.ini"), ini);  // profile list
        var box = Directory.CreateDirectory(Path.Combine(root, @"cfg\Thunderbird", @"Profiles\x.default\Mail\", "Local Folders")).FullName;
        // Each message carries both Message-ID and Content-Type, and counts once.
        var mail = "From - Mon\nMessage-ID: <{0}@x>\nContent-Type: text/plain\nSubject: s\n\nbody\n";
        File.WriteAllText(Path.Combine(box, "Sent"), string.Format(mail, 1) + string.Format(mail, 2));
        File.WriteAllText(Path.Combine(box, "Trash"), string.Format(mail, 3));
        File.WriteAllText(Path.Combine(box, "Trash.msf"), "index");
        File.WriteAllText(Path.Combine(box, "Junk"), string.Format(mail, 4) + "From - Mon\nContent-Type: text/plain\n\nno id\n");

        Assert.Equal(2, Wrapper.GetCleanableEntriesCount(EmailClients.THUNDERBIRD, PostBoxTypes.SENT_BOX, null));
        Assert.Equal(2, Wrapper.GetCleanableEntriesCount(EmailClients.THUNDERBIRD, PostBoxTypes.JUNK_BOX, null));
        Assert.Equal(new FileInfo(Path.Combine(box, "Trash")).Length,
                     Wrapper.GetCleanableEntriesSize(EmailClients.THUNDERBIRD, PostBoxTypes.TRASH_BOX, null));

        Wrapper.CleanEntries(EmailClients.THUNDERBIRD, PostBoxTypes.TRASH_BOX, null);

        Assert.Equal(0, new FileInfo(Path.Combine(box, "Trash")).Length);
        Assert.False(File.Exists(Path.Combine(box, "Trash.msf")));
        Assert.Equal(0, Wrapper.GetCleanableEntriesCount(EmailClients.THUNDERBIRD, PostBoxTypes.TRASH_BOX, null));
        Assert.Equal(2, Wrapper.GetCleanableEntriesCount(EmailClients.THUNDERBIRD, PostBoxTypes.SENT_BOX, null));
        Directory.Delete(root, true);
    }

    [Fact]
    public void OutlookJunkAndDeletedItemsAreCleaned()
    {
        var session = new Application().GetNamespace("MAPI");
        var junk = session.GetDefaultFolder(OlDefaultFolders.olFolderJunk);
        var trash = session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
        junk.Items.Add(new MailItem { Size = 100 });
        junk.Items.Add(new MailItem { Size = 200 });
        junk.Folders.Add("sub").Items.Add(new MailItem { Size = 50 });
        trash.Items.Add(new MailItem { Size = 10 });
        var outlook = OutlookCleaner.OutlookCleaner.Instance;

        // Subfolders count as one element each, but their items are sized.
        Assert.Equal(3, outlook.GetSpamFolderNumber());
        Assert.Equal(350, outlook.GetSpamFolderSpaceUsed());
        // A tree holding more than 2 GB still totals right.
        junk.Folders.Add("big").Items.Add(new MailItem { Size = int.MaxValue });
        Assert.Equal(350L + int.MaxValue, outlook.GetSpamFolderSpaceUsed());
        // Without Outlook's type library registered, the wrapper takes Outlook as not installed.
        Assert.Equal(0, Wrapper.GetCleanableEntriesCount(EmailClients.OUTLOOK, PostBoxTypes.JUNK_BOX, null));

        Wrapper.CleanEntries(EmailClients.OUTLOOK, PostBoxTypes.TRASH_BOX, null);
        Assert.Equal(0, outlook.GetDeletedObjectsNumber());

        // A junk clean within 10 seconds of a trash clean empties the trash once more.
        trash.Items.Add(new MailItem { Size = 10 });
        Wrapper.CleanEntries(EmailClients.OUTLOOK, PostBoxTypes.JUNK_BOX, null);
        Assert.Equal(0, junk.Items.Count + junk.Folders.Count);
        Assert.Equal(0, trash.Items.Count);
    }

    [Fact]
    public void WindowsLiveMailIsCountedAndCleanedInItsRegistryStoreOnly()
    {
        const string wlmKey = @"Software\Microsoft\Windows Live Mail";
        var root = Path.Combine(Path.GetTempPath(), "wlm" + Guid.NewGuid().ToString("N"));
        var sent = Directory.CreateDirectory(Path.Combine(root, "store", "account", "Sent Items")).FullName;
        File.WriteAllText(Path.Combine(sent, "1.eml"), "a");
        File.WriteAllText(Path.Combine(sent, "2.eml"), "bc");
        // Another drive's root, "D://": under Mono the folder "D:" of the working directory.
        var otherDrive = Directory.CreateDirectory(Path.Combine(root, "D:", "account", "Sent Items")).FullName;
        File.WriteAllText(Path.Combine(otherDrive, "3.eml"), "d");
        var workingDirectory = Environment.CurrentDirectory;
        Environment.CurrentDirectory = root;
        var cleaner = new EmlCleaner((int)EmailClients.LIVEMAIL);
        try
        {
            using (var key = Registry.CurrentUser.CreateSubKey(wlmKey))
                key.SetValue("Store Root", Path.Combine(root, "store"));
            cleaner.CheckStatus();
            Assert.Equal(2, cleaner.GetSentMailsNumber());
            Assert.Equal(3, cleaner.GetSentMailsSpaceUsed());
            cleaner.CleanMails(true, false, false);
            Assert.Empty(Directory.GetFiles(sent));

            // Without the store root no other folder is counted or cleaned.
            Registry.CurrentUser.DeleteSubKeyTree(wlmKey);
            cleaner.CheckStatus();
            Assert.Equal(0, cleaner.GetSentMailsNumber());
            cleaner.CleanMails(true, false, false);
            Assert.True(File.Exists(Path.Combine(otherDrive, "3.eml")));
        }
        finally
        {
            Environment.CurrentDirectory = workingDirectory;
            Registry.CurrentUser.DeleteSubKeyTree(wlmKey, false);
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void OutlookTypeLibraryRepairFillsWin64EntriesFromWin32()
    {
        var olb = Path.GetTempFileName();
        string[] typeLibs = { @"TypeLib\{00062FFF-0000-0000-C000-000000000046}", @"TypeLib\{0006F03A-0000-0000-C000-000000000046}" };
        try
        {
            foreach (var typeLib in typeLibs)
                using (var win32 = Registry.ClassesRoot.CreateSubKey(typeLib + @"\9.4\0\win32"))
                    win32.SetValue("", olb);
            // The first library has no win64 key; the second has one without a value.
            Registry.ClassesRoot.CreateSubKey(typeLibs[1] + @"\9.4\0\win64").Close();

            Assert.True(OutlookCleaner.RegistryFix.RepairInteropRegistryKeys());
            foreach (var typeLib in typeLibs)
                using (var win64 = Registry.ClassesRoot.OpenSubKey(typeLib + @"\9.4\0\win64"))
                    Assert.Equal(olb, win64.GetValue(""));
        }
        finally
        {
            foreach (var typeLib in typeLibs)
                Registry.ClassesRoot.DeleteSubKeyTree(typeLib, false);
            File.Delete(olb);
        }
    }

    [Fact]
    public void UnsupportedClientsAreLoggedAndCountZero()
    {
        var repository = LogManager.CreateRepository("mail" + Guid.NewGuid().ToString("N"));
        var memory = new MemoryAppender();
        BasicConfigurator.Configure(repository, memory);
        var logger = new ErrorHandler(LogManager.GetLogger(repository.Name, "test"), null, "test", 1f, default(LicenseKeyType), null);

        Assert.Equal(0, Wrapper.GetCleanableEntriesCount(EmailClients.LIVEMAIL, PostBoxTypes.SENT_BOX, logger));
        Wrapper.CleanEntries(EmailClients.LIVEMAIL, PostBoxTypes.SENT_BOX, logger);
        // Outlook Express and Windows Mail share value 2, which the wrapper rejects too.
        Assert.Equal(0, Wrapper.GetCleanableEntriesCount(EmailClients.OUTLOOK_EXPRESS, PostBoxTypes.SENT_BOX, logger));
        Assert.Equal(3, memory.PopAllEvents().Count(e => e.ExceptionObject is NotSupportedException));
    }
}
