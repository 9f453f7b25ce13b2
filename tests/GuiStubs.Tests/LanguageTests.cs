using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class LanguageTests
{
    private static AbFlexTrans.LanguageInfo Lang(string culture)
    {
        return new AbFlexTrans.AbFlexTrans().AllLanguages.Single(l => l.LanguageCultureName == culture);
    }

    [Fact]
    public void EveryKeyTheGuiReadsHasAUsableTextInEachLanguage()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test output folder until it reaches the folder that holds WashAndGo.
        while (!Directory.Exists(Path.Combine(dir, "WashAndGo")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        // Only literal keys in GetEntry("...") calls are collected; a key built at run time is not
        // checked.
        var keys = Directory.GetFiles(Path.Combine(dir, "WashAndGo", "src"), "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), "GetEntry\\(\"([^\"]+)\"\\)").Cast<Match>())
            .Select(m => m.Groups[1].Value).Distinct().ToList();
        Assert.NotEmpty(keys);
        foreach (var lang in new AbFlexTrans.AbFlexTrans().AllLanguages)
            foreach (string key in keys)
            {
                string text = lang.GetEntry(key);
                // A text equal to its key counts as missing.
                Assert.True(text != key, lang + " lacks " + key);
                // Throws FormatException when a text has unbalanced braces or a placeholder past
                // {1}.
                string.Format(text, 1, 2);
            }
    }
}
