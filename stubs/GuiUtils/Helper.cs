// Stand-in for the outside library GuiUtils: Helper, starting programs, documents and web pages,
// joining names for messages, and telling the Windows version.
using System;
using System.Diagnostics;

namespace GuiUtils
{
    public static class Helper
    {
        public enum WindowsVersion { WOSUNKNOWN, WOSXP, WOSVISTA, WOS7, WOS8, WOS10 }

        /// <summary>Opens a program, document, folder or web address; null when it can't be started.</summary>
        public static Process CreateProcess(string file)
        {
            return CreateProcess(file, "");
        }

        /// <summary>Starts the program with the arguments; null when it can't be started.</summary>
        public static Process CreateProcess(string file, string arguments)
        {
            try
            {
                return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = true });
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Joins the names for a message, e.g. "Opera, Safari".</summary>
        public static string ListToText(string[] items)
        {
            return string.Join(", ", items);
        }

        public static WindowsVersion GetOSVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
                return WindowsVersion.WOSUNKNOWN;
            Version v = os.Version;
            if (v.Major == 5)
                return WindowsVersion.WOSXP;
            if (v.Major == 6 && v.Minor == 0)
                return WindowsVersion.WOSVISTA;
            if (v.Major == 6 && v.Minor == 1)
                return WindowsVersion.WOS7;
            if (v.Major == 6)
                return WindowsVersion.WOS8;
            return v.Major >= 10 ? WindowsVersion.WOS10 : WindowsVersion.WOSUNKNOWN;
        }
    }
}
