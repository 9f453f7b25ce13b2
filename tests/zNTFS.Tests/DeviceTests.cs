using System.IO;
using System.Linq;
using Xunit;
using zNTFS;

public class DeviceTests
{
    [Fact]
    public void LoadsFolderAndSearchesByFilterLists()
    {
        string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        // c.LOG sits in a subfolder and has an upper-case extension, so the search must reach
        // nested folders and ignore case.
        foreach (string f in new[] { "a.log", "b.log", "keep.txt", Path.Combine("sub", "c.LOG") })
            File.WriteAllText(Path.Combine(root, f), "x");
        try
        {
            using (IDevice device = NTFS.GetDevice(root))
            {
                device.Load();
                Assert.Equal(4, device.AllFileCount());
                // Two folders: the root and sub.
                Assert.Equal(2, device.DirCount());

                device.EndsWith.Add(".log");
                device.ExcludeStartsWith.Add("b");
                var names = device.Search().Select(m => Path.GetFileName(m.Name)).OrderBy(n => n);
                // b.log matches EndsWith but is dropped by ExcludeStartsWith, and keep.txt matches
                // nothing.
                Assert.Equal(new[] { "a.log", "c.LOG" }, names);
            }
        }
        finally { Directory.Delete(root, true); }
    }
}
