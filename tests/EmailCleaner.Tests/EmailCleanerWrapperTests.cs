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
        var mail = "From - Mon\nMessage-ID: <{0}@x>\nSubject: s\n\nbody\n";
        File.WriteAllText(Path.Combine(box, "Sent"), string.Format(mail, 1) + string.Format(mail, 2));
        File.WriteAllText(Path.Combine(box, "Trash"), string.Format(mail, 3));
        File.WriteAllText(Path.Combine(box, "Trash.msf"), "index");
        File.WriteAllText(Path.Combine(box, "Junk"), string.Format(mail, 4) + "Content-Type: text/plain\n");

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
