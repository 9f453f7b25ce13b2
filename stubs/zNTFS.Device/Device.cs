// Stands in for the native NTFS volume readers zNTFS.x64.Device and zNTFS.x86.Device (a raw
// volume, a device). It serves a folder of this machine, named by the device name, as the
// volume: Load reads the folder's tree, and the counts, GetDir and Search answer from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace zNTFS
{
    public abstract class FolderDevice : IDisposable
    {
        private readonly string m_name;
        private List<string> m_dirs = new List<string>();
        private List<MFTFile> m_files = new List<MFTFile>();

        protected FolderDevice(string name)
        {
            m_name = name;
        }

        /// <summary>Reads the folder tree; directory ids are positions in breadth-first order, 0 is the root.</summary>
        public void Load()
        {
            m_dirs = new List<string> { Path.GetFullPath(m_name) };
            m_files = new List<MFTFile>();
            for (int i = 0; i < m_dirs.Count; i++)
            {
                m_dirs.AddRange(Directory.GetDirectories(m_dirs[i]));
                foreach (string file in Directory.GetFiles(m_dirs[i]))
                    m_files.Add(new MFTFile(file, System.IO.File.GetLastWriteTime(file)));
            }
        }

        public long AllFileCount() { return m_files.Count; }

        /// <summary>A folder read through System.IO shows each file under one name only, so it has no extra links.</summary>
        public long HardlinksCount() { return 0; }

        public long DirCount() { return m_dirs.Count; }

        public string GetDir(long dirId) { return m_dirs[(int)dirId]; }

        public List<MFTFile> Search(string[] sw, string[] ew)
        {
            return Search(sw, ew, new string[0], new string[0]);
        }

        public List<MFTFile> Search(string[] sw, string[] ew, string[] xsw, string[] xew)
        {
            return Search(sw, ew, xsw, xew, 0, ulong.MaxValue);
        }

        /// <summary>
        /// Matches file names (not paths), ignoring case as NTFS does: an empty starts-with or ends-with
        /// list lets every name through, a name matching any exclude entry is dropped. Of the matches,
        /// the first offset are skipped and at most count returned. Names come back as full paths.
        /// </summary>
        public List<MFTFile> Search(string[] sw, string[] ew, string[] xsw, string[] xew, ulong offset, ulong count)
        {
            List<MFTFile> ret = new List<MFTFile>();
            ulong matched = 0;
            foreach (MFTFile file in m_files)
            {
                string name = Path.GetFileName(file.Name);
                if ((sw.Length > 0 && !sw.Any(s => name.StartsWith(s, StringComparison.OrdinalIgnoreCase)))
                    || (ew.Length > 0 && !ew.Any(s => name.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
                    || xsw.Any(s => name.StartsWith(s, StringComparison.OrdinalIgnoreCase))
                    || xew.Any(s => name.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
                    continue;
                if (matched++ < offset)
                    continue;
                if ((ulong)ret.Count >= count)
                    break;
                ret.Add(file);
            }
            return ret;
        }

        /// <summary>NTFS keeps its own metadata files ($MFT, $LogFile, ...) under names starting with '$'.</summary>
        public List<string> GetStandardExcludeStartsWith()
        {
            return new List<string> { "$" };
        }

        public void Dispose()
        {
            m_dirs = new List<string>();
            m_files = new List<MFTFile>();
        }
    }
}

namespace zNTFS.x64
{
    public class Device : FolderDevice
    {
        public Device(string name) : base(name) { }
    }
}

namespace zNTFS.x86
{
    public class Device : FolderDevice
    {
        public Device(string name) : base(name) { }
    }
}
