using System;
using System.Runtime.InteropServices;

namespace ChuckCore.Helpers
{
	public static class WindowsExplorerCalls
	{
		/// <summary>
		/// SHChangeNotify event id and flag; with SHCNF_IDLIST both item arguments are read as item
		/// ID lists, and here both are null.
		/// </summary>
		private const int SHCNE_ASSOCCHANGED = 0x08000000;
		private const int SHCNF_IDLIST = 0;

		[DllImport("shell32.dll")]
		private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr wItem2);

		/// <summary>
		/// We are doing sanitization of Windows explorer mru caches. To make this action efficient and really working,
		/// the caches in the running explorer are to be re-created. This is done efficiently with this call
		/// if it simply doesn't work any other (logoff etc.) is needed to make it work.
		/// </summary>
		public static void ClearWindowsExplorerCache(AbLogger.ErrorHandler eh)
		{
			try
			{
				// Asks the shell to refresh its association data; any failure is logged through eh
				// and never thrown to the caller.
				SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
			}
			catch (Exception exc)
			{
				eh.LogException(exc);
			}
		}
	}
}
