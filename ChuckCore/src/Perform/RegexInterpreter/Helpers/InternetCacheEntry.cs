/*
 * Declares combinable cache-entry flags and a struct whose fields follow the WinINet
 * INTERNET_CACHE_ENTRY_INFO record, with CacheEntryType holding those flags.
 */
using System;
using System.Runtime.InteropServices;

namespace ChuckCore.Perform.RegexInterpreter.Helpers
{
	/// <summary>
	/// 
	/// http://www.pinvoke.net/default.aspx/Enums/INTERNET_CACHE_ENTRY_INFO_FLAGS.html
	/// 
	/// </summary>
	[Flags]
	public enum CacheEntryTypes
	{
		/// <summary>
		/// Each member is a single bit, so one entry's type can combine several with bitwise OR,
		/// such as Normal | Cookie.
		/// </summary>
		Edited = 0x00000008,
		TrackOffline = 0x00000010,
		TrackOnline = 0x00000020,
		Sticky = 0x00000004,
		Cookie = 0x00100000,
		Normal = 0x00000001,
		UrlHistory = 0x00200000,
		Sparse = 0x00010000
	}



	/// <summary>
	/// Copied from
	/// http://www.pinvoke.net/default.aspx/Enums/INTERNET_CACHE_ENTRY_INFO.html
	/// </summary>
	public struct INTERNET_CACHE_ENTRY_INFO
	{
		public uint dwStructSize;
		public String lpszSourceUrlName;
		public String lpszLocalFileName;
		public CacheEntryTypes CacheEntryType;
		public uint dwUseCount;
		public uint dwHitRate;
		/// <summary>
		/// dwSizeLow and dwSizeHigh are the low and high 32-bit halves of one size; high 1 and low
		/// 0 give 4294967296 bytes.
		/// </summary>
		public uint dwSizeLow;
		public uint dwSizeHigh;
		/// <summary>
		/// Each FILETIME also splits its value into low and high 32-bit parts, combined like the
		/// size fields.
		/// </summary>
		public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;
		public IntPtr lpHeaderInfo;
		public uint dwHeaderInfoSize;
		public String lpszFileExtension;
		public uint dwReserved;
		public uint dwExemptDelta;
	}
}
