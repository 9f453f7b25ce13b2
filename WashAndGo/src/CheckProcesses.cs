/*
 * Finds the running processes whose name matches Name, ignoring case, and can kill them. The
 * constants are upper-case process names without extension, for browsers and mail programs. The
 * list is a snapshot taken by Refresh, so IsRunning and Kill act on the state at the last Refresh,
 * not on live processes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace WashAndGo
{
    internal class CheckProcesses
    {
        public static readonly string CHROME = "CHROME";
        public static readonly string FIREFOX = "FIREFOX";
        public static readonly string INTERNETEXPLORER = "IEXPLORE";
        public static readonly string OPERA = "OPERA";
        public static readonly string SAFARI = "SAFARI";

        public static readonly string OUTLOOK = "OUTLOOK";
        public static readonly string THUNDERBIRD = "THUNDERBIRD";
        public static readonly string OUTLOOKEXPRESS = "MSIMN";
        public static readonly string WINMAIL = "WINMAIL";

        List<System.Diagnostics.Process> m_processes;

        public string Name { get; set; }
        public bool IsRunning
        {
            get
            {
                return m_processes.Count > 0;
            }
        }

        /// <summary>
        /// Takes its own snapshot of all processes.
        /// </summary>
        public CheckProcesses(string name)
        {
            Name = name;
            Refresh();
        }

        /// <summary>
        /// Lets several instances share one GetProcesses array instead of each one enumerating the
        /// system.
        /// </summary>
        public CheckProcesses(string name, System.Diagnostics.Process[] processes)
        {
            Name = name;
            Refresh(processes);
        }

        public void Refresh()
        {
            Refresh(System.Diagnostics.Process.GetProcesses());
        }

        public void Refresh(System.Diagnostics.Process[] processes)
        {
            // Compares upper-cased names, so "chrome" matches CHROME. After any Refresh,
            // m_processes is a list and never null.
            var appProcesses = processes.Where(item => item.ProcessName.ToUpper() == Name.ToUpper());
            if (appProcesses.Count() == 0)
            {
                m_processes = new List<Process>();
            }
            else
            {
                m_processes = appProcesses.ToList();
            }
        }

        public void Kill()
        {
            // Each failed Kill, for example on a process that has already exited, is ignored so
            // that the remaining processes are still tried.
            foreach( var p in m_processes)
            {
                try
                {
                    p.Kill();
                }
                catch
                {
                }
            }
        }
    }

}
