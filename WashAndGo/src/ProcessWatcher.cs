/*
 * Polls the running processes every ten seconds and reports which of seven watched browsers and
 * mail clients have stopped since the previous poll. The constructor builds a CheckProcesses
 * instance for each program from one process snapshot, and Start and Stop only enable or disable
 * the timer. On each tick the old IsRunning flags are saved and every checker is refreshed from
 * one new shared snapshot. Each program that went from running to not running is added to the list
 * passed to ProcessesClosed.
 */
using System.Collections.Generic;
using WashAndGo.Api.Entities;
using WashAndGo.Api;
using System.Timers;
using System.Diagnostics;
using static GuiUtils.Helper;

namespace WashAndGo
{
    class ProcessWatcher
    {
        public enum Processes { Chrome, InternetExplorer, FireFox, Opera, Safari, Outlook, Thunderbird };
        /// <summary>
        /// Each enum member has its own branch; a value outside the enum returns an empty string.
        /// </summary>
        public static string ProcessesToString(Processes process)
        {
            string name = string.Empty;
            if (process == Processes.Chrome)
                name = "Google Chrome";
            else if (process == Processes.FireFox)
                name = "Mozilla Firefox";
            else if (process == Processes.InternetExplorer)
                name = "Internet Explorer";
            else if (process == Processes.Opera)
                name = "Opera";
            else if (process == Processes.Safari)
                name = "Safari";
            else if (process == Processes.Outlook)
                name = "Outlook";
            else if (process == Processes.Thunderbird)
                name = "Thunderbird";
            return name;
        }

        /// <summary>
        /// Event will be invoked if one of the browser was closed
        /// </summary>
        public event Event<List<Processes>> ProcessesClosed;
        /// <summary>
        /// Gets if the process is still running
        /// </summary>
        public bool IsRunning { get { return m_timer.Enabled; } }
        /// <summary>
        /// The interval is in milliseconds, so 10000 is ten seconds. No SynchronizingObject is set,
        /// so System.Timers raises Elapsed on a thread-pool thread and ProcessesClosed handlers run
        /// off the UI thread.
        /// </summary>
        System.Timers.Timer m_timer = new System.Timers.Timer(10000);
        CheckProcesses m_chrome, m_ie, m_firefox, m_opera, m_safari, m_outlook, m_thunderbird;
        public ProcessWatcher()
        {
            // Gives every checker its starting state from one shared snapshot, so the first tick
            // has something to compare against.
            Process[] proc = Process.GetProcesses();
            m_chrome = new CheckProcesses(CheckProcesses.CHROME, proc);
            m_ie = new CheckProcesses(CheckProcesses.INTERNETEXPLORER, proc);
            m_firefox = new CheckProcesses(CheckProcesses.FIREFOX, proc);
            m_opera = new CheckProcesses(CheckProcesses.OPERA, proc);
            m_safari = new CheckProcesses(CheckProcesses.SAFARI, proc);
            m_outlook = new CheckProcesses(CheckProcesses.OUTLOOK, proc);
            m_thunderbird = new CheckProcesses(CheckProcesses.THUNDERBIRD, proc);
            m_timer.Elapsed += new ElapsedEventHandler(m_timer_Elapsed);
            // Watching begins only after Start; until then IsRunning is false.
            m_timer.Enabled = false;
        }
        public void Start()
        {
            m_timer.Start();
        }
        public void Stop()
        {
            m_timer.Stop();
        }

        /// <summary>
        /// Every 10 seconds this method checks if a browser was closed
        /// </summary>
        private void m_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The previous states must be read before Refresh overwrites them, because the
            // comparison below needs both.
            bool chr = m_chrome.IsRunning;
            bool ie = m_ie.IsRunning;
            bool fr = m_firefox.IsRunning;
            bool op = m_opera.IsRunning;
            bool sa = m_safari.IsRunning;
            bool ol = m_outlook.IsRunning;
            bool th = m_thunderbird.IsRunning;
            Process[] proc = Process.GetProcesses();
            m_chrome.Refresh(proc);
            m_ie.Refresh(proc);
            m_firefox.Refresh(proc);
            m_opera.Refresh(proc);
            m_safari.Refresh(proc);
            m_outlook.Refresh(proc);
            m_thunderbird.Refresh(proc);

            // Only running-to-stopped transitions count: Chrome true before and false now adds
            // Chrome, while a program that is still running adds nothing. The event fires at most
            // once per tick with all closures, and not at all when the list is empty.
            List<Processes> list = new List<Processes>();
            if (!m_chrome.IsRunning && chr) list.Add(Processes.Chrome);
            if (!m_ie.IsRunning && ie) list.Add(Processes.InternetExplorer);
            if (!m_firefox.IsRunning && fr) list.Add(Processes.FireFox);
            if (!m_opera.IsRunning && op) list.Add(Processes.Opera);
            if (!m_safari.IsRunning && sa) list.Add(Processes.Safari);
            if (!m_outlook.IsRunning && ol) list.Add(Processes.Outlook);
            if (!m_thunderbird.IsRunning && th) list.Add(Processes.Thunderbird);
            if (list.Count > 0 && ProcessesClosed != null)
                ProcessesClosed(this, list);
        }
    }
}
