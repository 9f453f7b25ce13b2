/*
 * Runs cleaning in the background in two ways. When a ProcessWatcher reports that browsers or mail
 * programs closed, it searches only those programs' traces, optionally backs them up, cleans them
 * and saves a protocol. Once a minute a timer checks whether eight hours have passed since
 * Settings.LastClean and, if so, calls Forms.Cleaner.Main.Clean. Both paths ask the user first
 * through ForceClean on the UI thread unless Settings.AutoCleaningForce is set, and both show tray
 * balloons when Settings.ShowBalloonTips is on. Start and Stop switch the watcher and the timer
 * together; closed-program work runs on the thread pool and timer ticks run on pool threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WashAndGo.Api;
using WashAndGo.Api.Results.ResultTree;
using WashAndGo.Dialog;

namespace WashAndGo
{
    public class BackgroundCleaner
    {
        /// <summary>
        /// Reflects only the watcher; the timer's state is not consulted, so Start skips both parts
        /// when the watcher already runs.
        /// </summary>
        public bool IsRunning { get { return m_watcher.IsRunning; } }

        /// <summary>
        /// Raises ProcessesClosed with the list of watched programs that have closed; the handler
        /// is attached in the constructor.
        /// </summary>
        private ProcessWatcher m_watcher = new ProcessWatcher();
        /// <summary>
        /// Fires every 60,000 ms, and each tick only re-checks the eight-hour condition, so a clean
        /// may start up to a minute after it becomes due.
        /// </summary>
        private System.Timers.Timer m_longTimer = new System.Timers.Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
        /// <summary>
        /// 1 while a tick's clean question is open; later ticks then skip the question.
        /// </summary>
        private int m_asking;

        /// <summary>
        /// Wires both event sources but leaves the timer disabled, so nothing fires before Start is
        /// called.
        /// </summary>
        public BackgroundCleaner()
        {
            m_watcher.ProcessesClosed += m_watcher_ProcessesClosed;
            m_longTimer.Enabled = false;
            m_longTimer.Elapsed += m_longTimer_Elapsed;
        }

        /// <summary>
        /// Does nothing when the watcher already runs, so a second Start restarts neither part.
        /// </summary>
        public void Start()
        {
            if (!IsRunning)
            {
                m_watcher.Start();
                m_longTimer.Start();
            }
        }

        /// <summary>
        /// Stops both parts unconditionally; work already queued from a closed-program event or a
        /// tick in progress is not cancelled.
        /// </summary>
        public void Stop()
        {
            m_watcher.Stop();
            m_longTimer.Stop();
        }

        /// <summary>
        /// Queues the work on the thread pool so the watcher's thread is not held by the search,
        /// the blocking question or the balloon; any exception inside is swallowed, so a failure
        /// only skips this clean.
        /// </summary>
        private void m_watcher_ProcessesClosed(object sender, List<ProcessWatcher.Processes> e)
        {
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                {
                    try
                    {
                        // appIds collects the search targets and apps the display names for the
                        // question and the balloon; isBrowser records whether any closed program
                        // was a browser.
                        var appIds = new List<IResultTreeNode>();
                        var apps = new List<string>();
                        var isBrowser = false;
                        // Each closed program adds its ids and its name. For example, if Chrome
                        // and Outlook closed, appIds holds the ids of both, apps holds two names,
                        // isBrowser is true, and Thunderbird is skipped.
                        if (e.Contains(ProcessWatcher.Processes.Chrome))
                        {
                            appIds.AddRange(ApplicationIdHepler.GetChrome(Log.ErrorHandler));
                            isBrowser = true;
                            apps.Add(ProcessWatcher.ProcessesToString(ProcessWatcher.Processes.Chrome));
                        }
                        if (e.Contains(ProcessWatcher.Processes.InternetExplorer))
                        {
                            appIds.AddRange(ApplicationIdHepler.GetInternetExplorer(Log.ErrorHandler));
                            isBrowser = true;
                            apps.Add(ProcessWatcher.ProcessesToString(ProcessWatcher.Processes.InternetExplorer));
                        }
                        if (e.Contains(ProcessWatcher.Processes.FireFox))
                        {
                            appIds.AddRange(ApplicationIdHepler.GetFirefox(Log.ErrorHandler));
                            isBrowser = true;
                            apps.Add(ProcessWatcher.ProcessesToString(ProcessWatcher.Processes.FireFox));
                        }
                        if (e.Contains(ProcessWatcher.Processes.Opera))
                        {
                            appIds.AddRange(ApplicationIdHepler.GetOpera(Log.ErrorHandler));
                            isBrowser = true;
                            apps.Add(ProcessWatcher.ProcessesToString(ProcessWatcher.Processes.Opera));
                        }
                        if (e.Contains(ProcessWatcher.Processes.Safari))
                        {
                            appIds.AddRange(ApplicationIdHepler.GetSafari(Log.ErrorHandler));
                            isBrowser = true;
                            apps.Add(ProcessWatcher.ProcessesToString(ProcessWatcher.Processes.Safari));
                        }
                        // Mail programs add ids and a name but leave isBrowser unchanged, so
                        // Outlook closing alone does not pull in Silverlight cookies.
                        if (e.Contains(ProcessWatcher.Processes.Outlook))
                        {
                            appIds.AddRange(ApplicationIdHepler.GetOutlook(Log.ErrorHandler));
                            apps.Add(ProcessWatcher.ProcessesToString(ProcessWatcher.Processes.Outlook));
                        }
                        if (e.Contains(ProcessWatcher.Processes.Thunderbird))
                        {
                            appIds.AddRange(ApplicationIdHepler.GetThunderbird(Log.ErrorHandler));
                            apps.Add(ProcessWatcher.ProcessesToString(ProcessWatcher.Processes.Thunderbird));
                        }

                        // Nothing happens when no ids were found, even if programs closed, for
                        // example when every getter returned an empty list.
                        if (appIds.Count > 0)
                        {
                            if (isBrowser)
                            {
                                // Silverlight cookies are added once, and only when at least one
                                // browser contributed to the list.
                                appIds.AddRange(ApplicationIdHepler.GetSilverlightCookies(Log.ErrorHandler));
                            }

                            // The search is restricted to the collected applications, with
                            // registry scanning off and QuickSearch on; its exceptions are the
                            // texts of the checked Settings.SearchExceptions items.
                            var search = new Search(Log.ErrorHandler, "WashAndGo", App.SHREDDER_LOCK, Settings.IsGermanLanguage)
                                {
                                    OnlySearchTheseApplications = appIds,
                                    SearchExceptions = Settings.SearchExceptions.Where(item => item.IsChecked).Select(item => item.Text).ToArray(),
                                    ScanRegistry = false,
                                    QuickSearch = true
                                };

                            // Builds the chain search, then optional backup, then clean, then
                            // cleaner_Finished, through Finished handlers. With backups on, the
                            // clean is created from the backup once it finishes; otherwise it is
                            // created directly from the search.
                            search.Finished +=
                                (searchSender, searchArgs) =>
                                {
                                    // start backup
                                    if (Settings.UseBackups)
                                    {
                                        var backup = search.CreateBackup();
                                        backup.Finished += (backupSender, backupArgs) =>
                                            {
                                                // start clean
                                                var cleaner = backup.CreateClean(Settings.DeleteMethod, Settings.ProtocolsType, Settings.IsGermanLanguage);
                                                cleaner.Finished += cleaner_Finished;
                                                cleaner.Start();
                                            };
                                        backup.Start();
                                    }
                                    else
                                    {
                                        // start clean
                                        var cleaner = search.CreateClean(Settings.DeleteMethod, Settings.ProtocolsType, Settings.IsGermanLanguage);
                                        cleaner.Finished += cleaner_Finished;
                                        cleaner.Start();
                                    }
                                };

                            // Stays true when AutoCleaningForce is set; otherwise
                            // Dispatcher.Invoke blocks this worker until the user answers on the
                            // UI thread, and that answer replaces it.
                            bool clean = true;
                            if (!Settings.AutoCleaningForce)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new ThreadStart(() =>
                                    {
                                        clean = ForceClean.Ask(string.Format(Settings.Language.GetEntry("msg.want.to.clean.programs"), GuiUtils.Helper.ListToText(apps.ToArray())));
                                    }));
                            }

                            if (clean)
                            {
                                // The search starts only when the user agreed; declining leaves
                                // the prepared search unused and shows no balloon.
                                search.Start();

                                if (Settings.ShowBalloonTips)
                                {
                                    // The balloon names the closed programs and is shown for
                                    // 30,000 ms.
                                    App.TrayIcon.ShowBalloonTip((int)TimeSpan.FromSeconds(30).TotalMilliseconds, Settings.Language.GetEntry("msgtitle.trashpolice"), string.Format(Settings.Language.GetEntry("msg.cleaning.program"), GuiUtils.Helper.ListToText(apps.ToArray())), System.Windows.Forms.ToolTipIcon.Info);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                });
        }
     

        /// <summary>
        /// Expects sender to be the Cleaner that finished, since it is attached only to cleaners
        /// created in m_watcher_ProcessesClosed. It saves that clean's protocol before the optional
        /// 3-second balloon.
        /// </summary>
        void cleaner_Finished(object sender, EventArgs e)
        {
            var cleaner = sender as Cleaner;
            var protocol = cleaner.CreateCleanProtocol();
            protocol.Save();

            if (Settings.ShowBalloonTips)
            {
                App.TrayIcon.ShowBalloonTip((int)TimeSpan.FromSeconds(3).TotalMilliseconds, Settings.Language.GetEntry("msgtitle.trashpolice"), Settings.Language.GetEntry("msgtitle.backgroundclean.done"), System.Windows.Forms.ToolTipIcon.Info);
            }

        }

        /// <summary>
        /// A clean is due when LastClean plus eight hours lies before now; for example, a last
        /// clean at 09:00 becomes due at the first tick after 17:00. This class never updates
        /// LastClean, so while it stays old, a declined question is asked again at a later tick.
        /// </summary>
        void m_longTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Settings.LastClean.AddHours(8) < DateTime.Now)
            {
                // Nothing happens while Forms.Cleaner.Main.Clean is null.
                if (Forms.Cleaner.Main.Clean != null)
                {
                    // Without AutoCleaningForce it stays true only when the user agrees in the
                    // dialog, which runs on the UI thread while this timer thread waits.
                    bool clean = true;
                    if (!Settings.AutoCleaningForce)
                    {
                        // The timer keeps ticking while the question is open; only one is asked.
                        if (Interlocked.Exchange(ref m_asking, 1) == 1)
                        {
                            return;
                        }
                        clean = true;
                        try
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                if (!ForceClean.Ask(Settings.Language.GetEntry("msg.want.to.clean")))
                                {
                                    clean = false;
                                }
                            }));
                        }
                        finally
                        {
                            // Reset in finally so that a failed Invoke does not block every later
                            // question.
                            m_asking = 0;
                        }
                    }

                    if (clean)
                    {
                        try
                        {
                            // Called with (true, true); an exception from it or from the balloon
                            // is swallowed.
                            Forms.Cleaner.Main.Clean(true, true);
                            if (Settings.ShowBalloonTips)
                            {
                                App.TrayIcon.ShowBalloonTip((int)TimeSpan.FromSeconds(30).TotalMilliseconds, Settings.Language.GetEntry("msgtitle.trashpolice"), Settings.Language.GetEntry("msg.auto.clean"), System.Windows.Forms.ToolTipIcon.Info);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
