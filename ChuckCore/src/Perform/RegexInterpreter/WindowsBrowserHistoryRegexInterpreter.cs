using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using ChuckCore.Perform.RegexInterpreter.Helpers;

namespace ChuckCore.Perform.RegexInterpreter
{
    /// <summary>
    /// Cleans the browser history kept in the Windows internet cache (index.dat): each
    /// "visited:" entry is an entry, its cached size the size, and replacing deletes them.
    /// Outside Windows there is no such cache.
    /// </summary>
    public class WindowsBrowserHistoryRegexInterpreter : IRegexInterpreter
    {
        private const string HistorySearchPattern = "visited:";
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        // The ANSI entry points, because INTERNET_CACHE_ENTRY_INFO marshals its strings as ANSI.
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern IntPtr FindFirstUrlCacheEntry(string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool FindNextUrlCacheEntry(IntPtr hEnumHandle, IntPtr lpNextCacheEntryInfo, ref int lpdwNextCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool DeleteUrlCacheEntry(string lpszUrlName);

        private int _entriesCount;

        public string GetReplacedText(string text)
        {
            foreach (var entry in GetHistoryEntries())
            {
                if (!DeleteUrlCacheEntry(entry.lpszSourceUrlName))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return text;
        }

        public bool IsMatch(string content)
        {
            _entriesCount = GetHistoryEntries().Count;
            return _entriesCount > 0;
        }

        public int GetEntriesCount(string content = null)
        {
            return _entriesCount;
        }

        public long GetDataSize(string content)
        {
            return GetHistoryEntries().Sum(entry => (long) (((ulong) entry.dwSizeHigh << 32) | entry.dwSizeLow));
        }

        private static List<INTERNET_CACHE_ENTRY_INFO> GetHistoryEntries()
        {
            var entries = new List<INTERNET_CACHE_ENTRY_INFO>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return entries;
            var size = 0;
            var buffer = IntPtr.Zero;
            var handle = FindFirstUrlCacheEntry(HistorySearchPattern, buffer, ref size);
            try
            {
                if (handle == IntPtr.Zero && Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
                {
                    buffer = Marshal.AllocHGlobal(size);
                    handle = FindFirstUrlCacheEntry(HistorySearchPattern, buffer, ref size);
                }
                var bufferSize = size;
                while (handle != IntPtr.Zero)
                {
                    entries.Add((INTERNET_CACHE_ENTRY_INFO) Marshal.PtrToStructure(buffer, typeof(INTERNET_CACHE_ENTRY_INFO)));
                    size = bufferSize;
                    if (FindNextUrlCacheEntry(handle, buffer, ref size))
                        continue;
                    if (Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER)
                        break;
                    buffer = Marshal.ReAllocHGlobal(buffer, (IntPtr) size);
                    bufferSize = size;
                    if (!FindNextUrlCacheEntry(handle, buffer, ref size))
                        break;
                }
            }
            finally
            {
                if (handle != IntPtr.Zero)
                    FindCloseUrlCache(handle);
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
            }
            return entries;
        }
    }
}
