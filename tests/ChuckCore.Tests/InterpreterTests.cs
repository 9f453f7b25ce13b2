using System;
using System.IO;
using System.Text;
using ChuckCore.Helpers.IniFiles.IniFileParser;
using ChuckCore.Model;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform.ActionSteps;
using ChuckCore.Perform.RegexInterpreter;
using Xunit;

public class InterpreterTests
{
    [Fact]
    public void RegularInterpreterCountsSizesAndReplacesOnlyTheChosenGroup()
    {
        var content = "user=alice\nkeep=1\nuser=bob\n";
        var interpreter = new RegularRegexInterpreter("^user=(.*)$", "x-$1", 1);
        Assert.True(interpreter.IsMatch(content));
        Assert.Equal(2, interpreter.GetEntriesCount());
        Assert.Equal(8, interpreter.GetDataSize(content)); // "alice" + "bob"
        Assert.Equal("user=x-alice\nkeep=1\nuser=x-bob\n", interpreter.GetReplacedText(content));
        // Group 0 is the whole match; a null replacement removes it.
        Assert.Equal("\nkeep=1\n\n", new RegularRegexInterpreter("^user=.*$", null, 0).GetReplacedText(content));
        Assert.False(new RegularRegexInterpreter("^none", "", 0).IsMatch(content));
    }

    [Fact]
    public void IniInterpreterMatchesSectionAndKeyAndSkipsCleanedValues()
    {
        var content = "; File1=comment\r\n[Recent File List]\r\nFile1=c:\\a.doc\r\nfile2=\r\nMax=4\r\n[Other]\r\nFile1=x\r\n";
        var interpreter = new IniFileRegexInterpreter(@"^\[recent file list\]file\d+$", "");
        Assert.True(interpreter.IsMatch(content));
        Assert.Equal(1, interpreter.GetEntriesCount()); // file2 is already empty
        Assert.Equal(8, interpreter.GetDataSize(content));
        Assert.Equal(content.Replace("c:\\a.doc", ""), interpreter.GetReplacedText(content));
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
        Assert.Equal("", ini.Sections.GetExistingKey("missing"));
        Assert.Equal("Temp", ini.Sections["Paths"].Parameters.GetExistingKey("TEMP"));
        Assert.Equal("", ini.Sections["Paths"].Parameters.GetExistingKey("x"));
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
        var interpreter = new OfficeFileRegexInterpreter(new FileInfo(path), "^(creator|lastModifiedBy)$");
        Assert.True(interpreter.IsMatch(""));
        Assert.Equal(5, interpreter.GetDataSize(""));
        interpreter.GetReplacedText("");
        Assert.False(interpreter.IsMatch(""));
        Assert.True(new OfficeFileRegexInterpreter(new FileInfo(path), "title").IsMatch(""));
        File.Delete(path);
    }

    [Fact]
    public void FileContentReplacementRewritesMatchedFilesAndSortsTheStates()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        var path = Path.Combine(dir.FullName, "prefs.txt");
        File.WriteAllText(path, "name=alice\nname=bob\n", new UTF8Encoding(true));
        var filePattern = new CFilePattern { Id = 1 };
        var fileState = new FileState(new FileInfo(path), null, null, filePattern, true);
        var contentPattern = new CFileContentPattern("c", filePattern, "(?<=name=).*", "", false, ChuckCore.Model.Enums.Action.REPLACE_REGEXES, 0, RegexFileInterpreterType.REGULAR_EXPRESSION);
        var invertedPattern = new CFileContentPattern("i", filePattern, "secret", "", true, ChuckCore.Model.Enums.Action.REPLACE_REGEXES, 0, RegexFileInterpreterType.REGULAR_EXPRESSION);
        var contentState = new FileContentState(contentPattern, fileState, 2, 8);
        var invertedState = new FileContentState(invertedPattern, fileState, 1, 0);
        var gone = new FileState(new FileInfo(Path.Combine(dir.FullName, "gone.txt")), null, null, filePattern, true);
        var goneState = new FileContentState(contentPattern, gone, 1, 0);
        var group = new CGroup();
        group.States.Add(fileState);
        group.States.Add(contentState);
        group.States.Add(invertedState);
        group.States.Add(goneState);
        long reported = -1;
        var action = new FileContentReplacementAction(group);
        action.ChangingFileContent += (state, offset) => reported = offset;
        action.DoAction();

        var bytes = File.ReadAllBytes(path);
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { bytes[0], bytes[1], bytes[2] });
        Assert.Equal("name=\nname=\n", File.ReadAllText(path));
        Assert.Equal(2, reported);
        Assert.Contains(contentState, action.SuccessfullyChangedFiles);
        Assert.Contains(fileState, action.SuccessfullyChangedFiles);
        Assert.Equal(new AbstractState[] { fileState, invertedState, goneState }, action.NotChangableStates);
        Assert.Empty(action.UnsuccessfullyChangedFiles);
        dir.Delete(true);
    }
}
