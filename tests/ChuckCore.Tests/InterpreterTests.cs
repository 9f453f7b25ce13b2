using System;
using System.IO;
using System.Text;
using ChuckCore.Helpers.IniFiles.IniFileParser;
using ChuckCore.Perform.RegexInterpreter;
using Xunit;

public class InterpreterTests
{
    [Fact]
    public void RegularInterpreterCountsSizesAndReplacesOnlyTheChosenGroup()
    {
        var content = "user=alice\nkeep=1\nuser=bob\n";
        // The anchors match per line, so both user lines count while keep=1 does not.
        var interpreter = new RegularRegexInterpreter("^user=(.*)$", "x-$1", 1);
        Assert.True(interpreter.IsMatch(content));
        Assert.Equal(2, interpreter.GetEntriesCount());
        Assert.Equal(8, interpreter.GetDataSize(content)); // "alice" + "bob"
        // "x-$1" replaces only group 1, so "user=" stays.
        Assert.Equal("user=x-alice\nkeep=1\nuser=x-bob\n", interpreter.GetReplacedText(content));
        // Group 0 is the whole match; a null replacement removes it.
        Assert.Equal("\nkeep=1\n\n", new RegularRegexInterpreter("^user=.*$", null, 0).GetReplacedText(content));
        Assert.False(new RegularRegexInterpreter("^none", "", 0).IsMatch(content));
    }

    [Fact]
    public void IniInterpreterMatchesSectionAndKeyAndSkipsCleanedValues()
    {
        var content = "; File1=comment\r\n[Recent File List]\r\nFile1=c:\\a.doc\r\nfile2=\r\nMax=4\r\n[Other]\r\nFile1=x\r\n";
        // Section and key are matched as "[section]key" without regard to case. The comment line
        // and the [Other] section do not match.
        var interpreter = new IniFileRegexInterpreter(@"^\[recent file list\]file\d+$", "");
        Assert.True(interpreter.IsMatch(content));
        Assert.Equal(1, interpreter.GetEntriesCount()); // file2 is already empty
        // 8 is the length of c:\a.doc, the only value not yet empty.
        Assert.Equal(8, interpreter.GetDataSize(content));
        Assert.Equal(content.Replace("c:\\a.doc", ""), interpreter.GetReplacedText(content));
        // Once replaced, nothing is left to match.
        Assert.False(interpreter.IsMatch(interpreter.GetReplacedText(content)));
        // A null replacement removes the matching lines.
        Assert.Equal("[Other]\nB=2\n", new IniFileRegexInterpreter(@"\]A$", null).GetReplacedText("[Other]\nA=1\nB=2\n"));
    }

    [Fact]
    public void IniFileLooksUpNamesIgnoringCaseAndKeepsTheFirstValue()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "[Paths]\nTemp = c:\\tmp\ntemp=later\n; x=y\n");
        var ini = new IniFile(path);
        Assert.Equal("Paths", ini.Sections.GetExistingKey("paths"));
        // A missing name gives an empty string rather than null or an exception.
        Assert.Equal("", ini.Sections.GetExistingKey("missing"));
        Assert.Equal("Temp", ini.Sections["Paths"].Parameters.GetExistingKey("TEMP"));
        Assert.Equal("", ini.Sections["Paths"].Parameters.GetExistingKey("x"));
        // The value is trimmed of the spaces around '='. The later temp=later line does not
        // replace it.
        Assert.Equal("c:\\tmp", ini["Paths", "Temp"]);
        File.Delete(path);
    }

    [Fact]
    public void OfficeInterpreterEmptiesOnlyTheMatchingProperties()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
        using (var zip = new Ionic.Zip.ZipFile())
        {
            zip.AddEntry("docProps/core.xml", "<cp:coreProperties xmlns:cp=\"urn:cp\" xmlns:dc=\"urn:dc\"><dc:creator>Alice</dc:creator><dc:title>Plan</dc:title></cp:coreProperties>", Encoding.UTF8);
            zip.Save(path);
        }
        // Property names are matched without their namespace prefix.
        var interpreter = new OfficeFileRegexInterpreter(new FileInfo(path), "^(creator|lastModifiedBy)$");
        // The text argument is not used; the properties come from the file.
        Assert.True(interpreter.IsMatch(""));
        // 5 is the length of "Alice", the only matching property value.
        Assert.Equal(5, interpreter.GetDataSize(""));
        // The file itself is rewritten; the returned text is not needed.
        interpreter.GetReplacedText("");
        Assert.False(interpreter.IsMatch(""));
        // The title was not emptied and still matches.
        Assert.True(new OfficeFileRegexInterpreter(new FileInfo(path), "title").IsMatch(""));
        File.Delete(path);
    }

}
