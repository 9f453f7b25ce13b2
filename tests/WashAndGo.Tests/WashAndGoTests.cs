using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using WashAndGo;
using WashAndGo.Dialog;
using WashAndGo.Dialog.Schedule;
using Xunit;

// Only WashAndGo code that runs without a WPF type: App, the windows and Log.InitLogging (which reads
// App) need WPF and are not run here.
public class WashAndGoTests
{
    [Fact]
    public void OwnScheduleSurvivesTheSettingsText()
    {
        // As Settings.AutoCleaningOwnTiming stores and reads it.
        var weekly = new WeeklyContainer { Hour = 18, Minute = 30, Interval = 2 };
        weekly.Days.Add(DayOfWeek.Monday);
        weekly.Days.Add(DayOfWeek.Friday);

        // Round trip through the same text form the settings store.
        var back = (WeeklyContainer)SerializationHelper.Deserialize(typeof(WeeklyContainer), SerializationHelper.Serialize(weekly));

        Assert.Equal(Container.Types.Weekly, back.Type);
        Assert.Equal(new[] { 18, 30, 2 }, new[] { back.Hour, back.Minute, back.Interval });
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, back.Days.ToArray());
    }

    [Fact]
    public void ExceptionsTextDeclaringItsEncodingIsRead()
    {
        // As a StringWriter writes it, the text declares utf-16.
        var list = new List<SearchException> { new SearchException { Text = "Eigene Dateien\\B\u00fcro", IsChecked = true } };
        // A StringWriter reports UTF-16, so the XML declaration says utf-16 even though the text
        // is a .NET string. Deserialize must accept that.
        var writer = new StringWriter();
        new XmlSerializer(list.GetType()).Serialize(writer, list);

        var back = (List<SearchException>)SerializationHelper.Deserialize(typeof(List<SearchException>), writer.ToString());

        Assert.Equal("Eigene Dateien\\B\u00fcro", back.Single().Text);
    }

    [Fact]
    public void StoredTextWithADtdIsRefused()
    {
        // An inline DTD with an entity. ThrowsAny also accepts exceptions derived from
        // InvalidOperationException.
        string xml = "<?xml version=\"1.0\"?><!DOCTYPE a [<!ENTITY e \"x\">]><WeeklyContainer><Hour>1</Hour></WeeklyContainer>";
        Assert.ThrowsAny<InvalidOperationException>(() => SerializationHelper.Deserialize(typeof(WeeklyContainer), xml));
    }

    [Fact]
    public void OldLogIsCompressed()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        var log = new FileInfo(Path.Combine(dir, "WashAndGo.log.1"));
        File.WriteAllText(log.FullName, "line 1\nline 2\n");

        // The compressed copy is expected next to the log, named with ".gz" added.
        LogCompress.Compress(log);

        using (var gz = new GZipStream(File.OpenRead(log.FullName + ".gz"), CompressionMode.Decompress))
        using (var reader = new StreamReader(gz))
            Assert.Equal("line 1\nline 2\n", reader.ReadToEnd());
        Directory.Delete(dir, true);
    }

    [Fact]
    public void RunningProgramIsFoundByNameAndKilled()
    {
        // Needs a "sleep" program on PATH. Thirty seconds outlasts the test.
        Process child = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
        try
        {
            // Names are compared in upper case, as the constants are written.
            var check = new CheckProcesses("SLEEP", new[] { child });
            Assert.True(check.IsRunning);

            check.Kill();
            Assert.True(child.WaitForExit(5000));

            // With an empty list nothing matches, so IsRunning must turn false.
            check.Refresh(new Process[0]);
            Assert.False(check.IsRunning);
        }
        finally
        {
            // Cleans up the child when an assertion failed before Kill.
            if (!child.HasExited) child.Kill();
        }
    }
}
