using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using S = Shredder.Shredder;

public class ShredderTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
    /// removes it.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "shredder-" + Guid.NewGuid().ToString("N"));

    public ShredderTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    private string MakeFile(string name)
    {
        string path = Path.Combine(_dir, name);
        // 100000 bytes of fill, so every file has content for the overwrite passes.
        File.WriteAllBytes(path, Enumerable.Repeat((byte)0x5A, 100000).ToArray());
        return path;
    }

    // As WashAndGo's FileShredder dialog does: Files, SetMethod(method, 0, 1, 1), Delete(true).
    [Fact]
    public void DialogShredsQueuedFilesAndReportsThem()
    {
        var files = new List<string> { MakeFile("a.txt"), MakeFile("b ü.bin"), MakeFile("c") };
        var progress = new List<int>();
        S.ShredderProgressDelegate onProgress = () => progress.Add(S.ShredderProgress);
        // ProgressChanged is static, so the handler is removed in finally to keep it out of other
        // tests.
        S.ProgressChanged += onProgress;
        try
        {
            S.Files = files;
            S.SetMethod(S.DeleteMethods.DoD3, 0, 1, 1);
            var run = new Thread(() => S.Delete(true));
            run.Start();
            // The 30 s timeout makes a run that hangs fail instead of blocking the test run.
            Assert.True(run.Join(30000));
        }
        finally { S.ProgressChanged -= onProgress; }

        Assert.All(files, f => Assert.False(File.Exists(f)));
        // Only files that were shredded are listed, in queue order.
        Assert.Equal(files, S.FilesDeleted);
        Assert.Equal(100, progress.Last());
    }

    // As ChuckCore's FileShredder does: ClearList, Files, SetMethod, StartShredder with its own callbacks,
    // waiting for the negative progress. A missing file is not reported; the end comes once.
    [Fact]
    public void MissingFileIsNotReportedAndRunEndsOnce()
    {
        string real = MakeFile("real.txt"), missing = Path.Combine(_dir, "missing.txt");
        var deleted = new List<string>();
        int ends = 0;
        var done = new ManualResetEvent(false);
        // The file list is static state shared with other tests, so it is cleared before this run.
        S.ClearList();
        S.Files = new List<string> { missing, real };
        S.SetMethod(S.DeleteMethods.PETER_GUTMANN, 0, 1, 1);

        Assert.True(S.StartShredder(p => { deleted.Add(p); return true; },
                                    p => { if (p < 0) { ends++; done.Set(); } return p >= 0; }));
        Assert.True(done.WaitOne(30000));
        S.StopShredder();

        Assert.Equal(new[] { real }, deleted);
        Assert.False(File.Exists(real));
        Assert.Equal(1, ends);
    }

    // As WashAndGo's dialog cancels: Abort from another thread while Delete(true) waits stops the run
    // before its remaining files are shredded.
    [Fact]
    public void AbortStopsDeleteThatWaits()
    {
        var files = Enumerable.Range(0, 10).Select(i => MakeFile("f" + i)).ToList();
        var started = new ManualResetEvent(false);
        // The 200 ms pause on each progress event keeps the run busy long enough for Abort to land
        // before all ten files are done.
        S.ShredderProgressDelegate onProgress = () => { started.Set(); Thread.Sleep(200); };
        S.ProgressChanged += onProgress;
        try
        {
            S.Files = files;
            S.SetMethod(S.DeleteMethods.FAST, 0, 1, 1);
            var run = new Thread(() => S.Delete(true));
            run.Start();
            Assert.True(started.WaitOne(30000));
            S.Abort();
            Assert.True(run.Join(30000));
        }
        finally { S.ProgressChanged -= onProgress; }

        // At least one queued file must survive the abort.
        Assert.Contains(files, f => File.Exists(f));
        Assert.True(S.FilesDeleted.Count < files.Count);
    }
}
