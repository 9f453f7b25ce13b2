using System;
using AbSettingsKeeper;
using Microsoft.Win32;
using Xunit;

public class SettingsKeeperTests : IDisposable
{
    private readonly string m_app = "GuiStubsTest" + Guid.NewGuid().ToString("N");

    [Fact]
    public void ValuesWrittenAsSettingsDoesAreReadBack()
    {
        var keeper = new SettingsKeeper(Managers.ManagerType.RegistryLocalMachine, m_app, true);
        // Nothing stored yet: each typed read gives the caller's default.
        Assert.Equal("dflt", keeper.GetValue("BackupFolder", "dflt"));
        Assert.True(keeper.GetValue("ScanRegistry", true));
        Assert.Equal(-1, keeper.GetValue("DisplayLiteReg", -1));

        keeper.SetEntry("BackupFolder", @"D:\Backups\");
        keeper.SetEntry("ScanRegistry", false);
        keeper.SetEntry("SaveBackups", 4);

        // A second keeper on the same hive and application sees the values.
        var again = new SettingsKeeper(Managers.ManagerType.RegistryLocalMachine, m_app, true);
        Assert.Equal(@"D:\Backups\", again.GetValue("BackupFolder", ""));
        Assert.False(again.GetValue("ScanRegistry", true));
        Assert.Equal(4, again.GetValue("SaveBackups", 2));
    }

    public void Dispose()
    {
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\" + m_app, false);
    }
}
