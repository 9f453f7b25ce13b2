using System;
using System.Runtime.InteropServices;

namespace ChuckCore.Helpers
{
	public class RecycleBin
	{
		#region Imports
		// BOOL 
		// SHQueryRecycleBin()
		// LPTSTR pszRootPath,
		// LPSHQUERYRBINFO pSHQueryRBInfo

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		public static extern int SHQueryRecycleBin(
			[MarshalAs(UnmanagedType.LPTStr)] string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

		// The native struct is packed in 32-bit processes, while in 64-bit ones i64Size starts at
		// offset 8; a pointer-sized cbSize gives both layouts.
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
		public struct SHQUERYRBINFO
		{
			public IntPtr cbSize;
			public ulong i64Size;
			public ulong i64NumItems;
		} ;
		#endregion



		/// <summary>
		/// Gets the size of the recycle bin.
		/// </summary>
		/// <returns>The size of the recycle bin in bytes.</returns>
		public long GetSize()
		{

			SHQUERYRBINFO SHQueryRBInfo = new SHQUERYRBINFO();

			SHQueryRBInfo.cbSize = (IntPtr)Marshal.SizeOf(SHQueryRBInfo.GetType());

			int hResult = SHQueryRecycleBin(null, ref SHQueryRBInfo);
			Marshal.ThrowExceptionForHR(hResult);

			return (long)SHQueryRBInfo.i64Size;
		}

		/// <summary>
		/// Gets the number of files in the recycle bin.
		/// </summary>
		/// <returns>The number of files in the recycle bin.</returns>
		/// <remarks>Currently this method always returns 1,</remarks>
		public int GetCount()
		{
			return 1;
		}
	}
}
