// Stand-in for the outside library AbProcessManager (KnownProcess, ProcessChecker): a working
// replacement over System.Diagnostics.Process with only the members the mail cleaner calls.
using System;
using System.Diagnostics;

namespace AbProcessManager
{
    public enum KnownProcess
    {
        OUTLOOK,
        WINMAIL
    }

    public static class ProcessChecker
    {
        private static string GetProcessName(KnownProcess process)
        {
            switch (process)
            {
                case KnownProcess.OUTLOOK:
                    return "OUTLOOK";
                case KnownProcess.WINMAIL:
                    return "WinMail";
                default:
                    throw new ArgumentOutOfRangeException("process");
            }
        }

        private static Process[] GetProcesses(KnownProcess process)
        {
            // Windows compares process names without regard to case.
            var name = GetProcessName(process);
            return Array.FindAll(Process.GetProcesses(),
                                 p => string.Equals(p.ProcessName, name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsActive(KnownProcess process)
        {
            var processes = GetProcesses(process);
            foreach (var p in processes) p.Dispose();
            return processes.Length > 0;
        }

        /// <summary>Asks each running instance to exit by closing its main window.</summary>
        public static void ExitProcess(KnownProcess process)
        {
            foreach (var p in GetProcesses(process))
            {
                using (p)
                {
                    try { p.CloseMainWindow(); }
                    catch (InvalidOperationException) { } // it has exited meanwhile
                }
            }
        }

        public static void KillProcess(KnownProcess process)
        {
            foreach (var p in GetProcesses(process))
            {
                using (p)
                {
                    try { p.Kill(); }
                    catch (InvalidOperationException) { } // it has exited meanwhile
                }
            }
        }
    }
}
