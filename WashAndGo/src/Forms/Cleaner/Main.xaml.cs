/*
 * Runs the clean screen. It keeps one shared Search in a static property and waits for it to
 * finish. On request it runs an optional backup and then the cleaner, showing their progress and
 * results. Control flows from init to Search_Finished, then m_cleaning_Click, then either the
 * backup start and m_backup_Finished or directly startCleaner, and finally m_cleaner_Finished;
 * each stage attaches its handlers before starting the next object. Progress and finish handlers
 * do their UI work through Dispatcher.Invoke. The public static Clean delegate and Force flag
 * start a fresh scan through reclean, which replaces CurrentSearch and so re-runs init through
 * CurrentSearchChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WashAndGo.Api;
using WashAndGo.Api.Results.ResultTree;
using WashAndGo.Dialog;

namespace WashAndGo.Forms.Cleaner
{
    /// <summary>
    /// Interaktionslogik für Main.xaml
    /// </summary>
    public partial class Main : UserControl
    {
        /// <summary>
        /// Runs before any instance is built, so CurrentSearch already holds a Search when the
        /// first constructor calls init.
        /// </summary>
        static Main  ()
 {
 s_currentSearch = new WashAndGo.Api.Search (Log.ErrorHandler, "WashAndGo", App.SHREDDER_LOCK, Settings.IsGermanLanguage);
 }
 /// <summary>
 /// Backing field for CurrentSearch, shared by every Main instance.
 /// </summary>
 private static Search s_currentSearch;
        public static event EventHandler CurrentSearchChanged;
 /// <summary>
 /// The setter raises CurrentSearchChanged even when the same Search is assigned again. The sender
 /// passed is the new Search and the args are null, so handlers must not treat the sender as a
 /// control.
 /// </summary>
 public static Search CurrentSearch
 {
 get { return s_currentSearch; }
 set
 {
 s_currentSearch = value;
 if (CurrentSearchChanged != null)
 {
 CurrentSearchChanged (value, null);
 }
 }
 }

 /// <summary>
 /// Replaced on every init call; it wraps the CurrentSearch of that moment together with the
 /// m_status control.
 /// </summary>
 private SearchHelper m_searchHelper;
 /// <summary>
 /// Only set when backups are enabled; m_backup_Finished builds the cleaner from it.
 /// </summary>
 private Backup m_backup;
 private ProgressBar m_backupProgressBar;
 private TextBlock m_backupInfoText;
 /// <summary>
 /// Comes either from the search or from m_backup. The result click handlers read it and assume a
 /// cleaning run has already set it.
 /// </summary>
 private WashAndGo.Api.Cleaner m_cleaner;
 private ProgressBar m_cleanerProgressBar;
 private TextBlock m_cleanerInfoText;
        public GuiUtils.FormSwitcher FormSwitcher { get; set; }
        /// <summary>
        /// Static, so a reclean(true) request outlives the re-init caused by replacing
        /// CurrentSearch and is read when the new search finishes.
        /// </summary>
        public static bool Force { get; set; }
        public delegate void RecleanEventHandler(bool force, bool ignoreBrowser);
        /// <summary>
        /// Points at the reclean of the most recently constructed instance. It is null from the
        /// start of reclean until Search_Finished without Force, m_cleaner_Finished or an aborted
        /// browser check assigns it again, so callers must check for null.
        /// </summary>
        public static RecleanEventHandler Clean = null;
        /// <summary>
        /// One-shot flag set by reclean. It skips the browser dialog once and is cleared only when
        /// a browser question would have come up.
        /// </summary>
        private bool m_ignoreBrowser = false;

 /// <summary>
 /// init runs first, so the first search's Finished handler is attached before anything else. The
 /// static event subscription means any later CurrentSearch assignment re-runs init on this
 /// instance.
 /// </summary>
 public Main ()
 {
 InitializeComponent ();

 init ();

 Clean = new RecleanEventHandler (reclean);
 CurrentSearchChanged += new EventHandler (Main_CurrentSearchChanged);
 // Re-applies every text whenever the language setting changes.
 Settings.LanguageChanged += (e, o) => { setLang (); };
 setLang ();
 }

        private void setLang()
        {
            // Any exception from a lookup or an assignment is swallowed, leaving that text and all
            // later ones in the block unchanged.
            try
            {
                m_title.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.title");
                m_status.TitleNormal = Settings.Language.GetEntry("dlg.forms.cleaner.main.status.text");
                m_status.TitleWait = Settings.Language.GetEntry("dlg.forms.cleaner.main.status.text.wait");
                m_manuelText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.manuel.text");
                m_cleanerStart.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.cleaner.start");
                m_cleanerStart2.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.cleaner.start2");
                m_backupStatus.TitleNormal = Settings.Language.GetEntry("dlg.forms.cleaner.main.backupstatus.text");
                // Assigning this also undoes the renumbering that m_cleaning_Click applies to this
                // title when backups are off.
                m_cleanerStatus.TitleNormal = Settings.Language.GetEntry("dlg.forms.cleaner.main.cleanerstatus.text");
                m_automationLinkInfo.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.automationlink.info");
                m_automationLink.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.automationlink.text");
                m_ignoredAppsInfo.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.ignoredapps.info");
                m_ignoredApps.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.ignoredapps.text");

                m_filesNotDeleted.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.files.not,deleted.text");
                m_filesNotDeleted2.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.files.not,deleted.text2");
                m_restart.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.restart.text");
                m_showDeleteList.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.show.delete.list.text");
                m_protocolText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.protocol.text");
                m_reclean.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.reclean.text");
                m_backText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.back.text");
            }
            catch { }
        }

        private void Main_CurrentSearchChanged(object sender, EventArgs e)
        {
            init();
        }

 /// <summary>
 /// Attaches Search_Finished to the search that the new helper wraps. If that search is already
 /// Done, the buttons are shown here directly, because a finish that happened before the attach
 /// reached no handler.
 /// </summary>
 private void init ()
        {
            m_searchHelper = new SearchHelper(CurrentSearch, m_status);
            m_searchHelper.Search.Finished += new EventHandler(Search_Finished);
            if (m_searchHelper.Search.Status == StatusTypes.Done)
            {
                m_buttons.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The constructor already calls init, so this only acts if m_searchHelper is still
            // null when the control loads.
            if (m_searchHelper == null)
            {
                init();
            }
        }

        private void Search_Finished(object sender, EventArgs e)
        {
            // The check reads CurrentSearch, not the sender, so a Finished event from a search
            // that has since been replaced acts on the state of the current one. The UI work goes
            // through Dispatcher.Invoke so the event may come from any thread.
            if (CurrentSearch.Status == StatusTypes.Done)
            {
                Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                    {
                        m_buttons.Visibility = Visibility.Visible;
                        m_status.CurrentStatus = WashAndGo.Controls.Status.StatusTypes.Ready;
                        // Force is cleared only after m_cleaning_Click returns, including any
                        // modal dialogs it shows. On this path Clean is not restored here;
                        // m_cleaning_Click or m_cleaner_Finished does that.
                        if (Force)
                        {
                            m_cleaning_Click(null, null);
                            Force = false;
                        }
                        else
                        {
                            Clean = new RecleanEventHandler(reclean);
                        }
                    }));
            }
        }

        private void m_buttons_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible starts the ButtonsFadeIn storyboard from the resources;
            // hiding plays nothing.
            if (sender == this && ((bool)e.NewValue))
            {
                (FindResource("ButtonsFadeIn") as Storyboard).Begin(this);
            }
        }

        private void m_checkResults_Click(object sender, RoutedEventArgs e)
        {
            // Opens the result check form on the SEARCH child of the current result tree.
            // Finishing or cancelling it both bring this control back with the Left move type.
            IResultTreeNode search = CurrentSearch.ResultsTree.GetChildNodeWithName("SEARCH");

            CheckSearchResult csr = new CheckSearchResult(search, true);
            csr.Done += (o, args) =>
            {
                FormSwitcher.ShowForm(this, GuiUtils.FormSwitcher.MoveingTypes.Left);
            };
            csr.Canceled += (o, args) =>
            {
                FormSwitcher.ShowForm(this, GuiUtils.FormSwitcher.MoveingTypes.Left);
            };
            FormSwitcher.ShowForm(csr);
        }

        /// <summary>
        /// Hiding the buttons first keeps a second click from starting another run while this one
        /// is in progress. This handler is also called with null sender and args from
        /// Search_Finished, so it must not use them.
        /// </summary>
        private void m_cleaning_Click(object sender, RoutedEventArgs e)
        {
            m_buttons.Visibility = Visibility.Hidden;

            //Last Cleaning Date
            Settings.LastClean = DateTime.Now;

            // LastClean is stamped before any dialog or check, so it is updated even when the user
            // then closes WashAndGo at the browser question. The first-run questions come back on
            // every run until their dialog returns true.
            if (Settings.DoInitQuestions)
            {
                InitQuestions iq = new InitQuestions();
                if (iq.ShowDialog() == true)
                {
                    Settings.DoInitQuestions = false;
                }
            }

            // The browser check comes before CreateBackup and CreateClean. Browsers are closed, or
            // their trace IDs put on the search's temporary blacklist, before the backup or
            // cleaner is built from the search. If the user closes WashAndGo instead, nothing is
            // backed up or cleaned, and the screen waits as after a scan.
            if (!CheckForRunningBrowsers())
            {
                m_buttons.Visibility = Visibility.Visible;
                Clean = new RecleanEventHandler(reclean);
                return;
            }

            // With backups, the cleaner is created later from the finished backup in
            // m_backup_Finished. Without them, it is created from the search right away.
            if (Settings.UseBackups)
            {
                m_backupStatus.Visibility = Visibility.Visible;

                //Backup Status
                m_backupProgressBar = new ProgressBar();
                m_backupProgressBar.MinWidth = 200;
                m_backupStatus.AddStatus(m_backupProgressBar);

                m_backupInfoText = new TextBlock();
                m_backupInfoText.Margin = new Thickness(15, 0, 0, 0);
                m_backupInfoText.MaxWidth = 500;
                m_backupInfoText.TextWrapping = TextWrapping.Wrap;
                m_backupStatus.AddStatus(m_backupInfoText);

                m_backup = CurrentSearch.CreateBackup();

                //User Password
                if (Settings.HasBackupPassword)
                {
                    m_backup.UserDefinedPassword = Settings.BackupPassword;
                }

                // Zero means no limit. Otherwise the value is cast to long before multiplying. For
                // example, 4 gives 4 * 1024 * 1024 * 1024 = 4,294,967,296 bytes, which would not
                // fit in an int.
                if (Settings.MaxFileSizeInGB == 0)
                {
                    m_backup.MaxBackupFileSize = long.MaxValue;
                }
                else
                {
                    m_backup.MaxBackupFileSize = (long)Settings.MaxFileSizeInGB * 1024 * 1024 * 1024;
                }

                // Both handlers are attached before Start, so no report from the backup is missed.
                m_backup.StatusChanged += new EventHandler(m_backup_StatusChanged);
                m_backup.Finished += new EventHandler(m_backup_Finished);
                m_backup.Start();

                // Set after Start. If the backup reports from another thread, Dispatcher.Invoke
                // waits until this handler returns, so the later Ready status is not overwritten
                // by Loading.
                m_backupStatus.CurrentStatus = WashAndGo.Controls.Status.StatusTypes.Loading;
            }
            else
            {
                // Replaces the title's first character with 2 and keeps the rest from index 1. The
                // change stays on the control until setLang runs again.
                m_cleanerStatus.TitleNormal = "2" + m_cleanerStatus.TitleNormal.Substring(1);
                // Without backups, the cleaner is built straight from the search the helper wraps.
                m_cleaner = m_searchHelper.Search.CreateClean(Settings.DeleteMethod, Settings.ProtocolsType, Settings.IsGermanLanguage);
                startCleaner();
            }
        }

        private void CheckForRunningEmailClients()
        {
            Process[] currentProcesses = Process.GetProcesses();
            CheckProcesses cpOutlook = new CheckProcesses(CheckProcesses.OUTLOOK, currentProcesses);
            CheckProcesses cpThunderbird = new CheckProcesses(CheckProcesses.THUNDERBIRD, currentProcesses);
            CheckProcesses cpWinMail = new CheckProcesses(CheckProcesses.WINMAIL, currentProcesses);
            CheckProcesses cpOutlookExpress = new CheckProcesses(CheckProcesses.OUTLOOKEXPRESS, currentProcesses);

            if (cpOutlook.IsRunning || cpThunderbird.IsRunning || cpWinMail.IsRunning)
            {
                List<long> promisedIds = new List<long>();

                if (cpOutlook.IsRunning)
                {
                    promisedIds.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.OutlookIds()));
                }

                if (cpThunderbird.IsRunning)
                {
                    promisedIds.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.InternetThunderbirdIds()));
                }

                if (cpWinMail.IsRunning)
                {
                    promisedIds.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.WinMailIds()));
                }

                if (cpOutlookExpress.IsRunning)
                {
                    promisedIds.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.OutlookExpressIds()));
                }

                if (CurrentSearch != null)
                {
                    promisedIds = CurrentSearch.RemoveIdsNotFound(promisedIds);
                }

                if (promisedIds.Count > 0)
                {
                    CloseEmailClient.Actions action = Settings.EmailClientAction;
                    if (!m_ignoreBrowser && Settings.ShowBrowserActionDialog)
                    {
                        CloseEmailClient dlg = new CloseEmailClient();
                        dlg.Thunderbird = cpThunderbird.IsRunning;
                        dlg.Outlook = cpOutlook.IsRunning;
                        dlg.OeWinMail = cpWinMail.IsRunning;
                        dlg.ShowDialog();
                        action = dlg.Action;
                    }
                    m_ignoreBrowser = false;

                    switch (action)
                    {

                        case CloseEmailClient.Actions.CLOSE_WASH_AND_GO:
                            {
                                MainWindow.Handle.Close();
                                break;
                            }
                        case CloseEmailClient.Actions.CLOSE_EMAIL_CLIENT:
                            {
                                if (cpOutlook.IsRunning)
                                {
                                    cpOutlook.Kill();
                                }

                                if (cpThunderbird.IsRunning)
                                {
                                    cpThunderbird.Kill();
                                }

                                if (cpWinMail.IsRunning)
                                {
                                    cpWinMail.Kill();
                                }
                                break;
                            }
                        case CloseEmailClient.Actions.IGNORE_EMAIL_CLIENT:
                            {
                                this.m_searchHelper.Search.TemporaryBlacklistedIds.AddRange (promisedIds);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// False when the user chose to close WashAndGo.
        /// </summary>
        private bool CheckForRunningBrowsers()
        {
            // One process snapshot is shared by all five checks, so they agree on what was running
            // at this moment.
            Process[] currentProcesses = Process.GetProcesses();
            CheckProcesses cpChrome = new CheckProcesses(CheckProcesses.CHROME, currentProcesses);
            CheckProcesses cpInternetExplorer = new CheckProcesses(CheckProcesses.INTERNETEXPLORER, currentProcesses);
            CheckProcesses cpFireFox = new CheckProcesses(CheckProcesses.FIREFOX, currentProcesses);
            CheckProcesses cpOpera = new CheckProcesses(CheckProcesses.OPERA, currentProcesses);
            CheckProcesses cpSafari = new CheckProcesses(CheckProcesses.SAFARI, currentProcesses);

            if (cpChrome.IsRunning || cpInternetExplorer.IsRunning || cpFireFox.IsRunning || cpOpera.IsRunning || cpSafari.IsRunning)
            {
                // Collects, for each running browser, its trace IDs minus those that
                // RemoveIgnoredByCleaner drops.
                List<long> promisedIds = new List<long>();

                if (cpChrome.IsRunning)
                {
                    promisedIds.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.ChromeIds()));
                }

                if (cpInternetExplorer.IsRunning)
                {
                    promisedIds.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.InternetExplorerIds()));
                }

                if (cpFireFox.IsRunning)
                {
                    promisedIds.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.FirefoxIds()));
                }

                if (cpOpera.IsRunning)
                {
                    promisedIds.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.OperaIds()));
                }

                if (cpSafari.IsRunning)
                {
                    promisedIds.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.SafariIds()));
                }

                // The list passes through the search's RemoveIdsNotFound. If it ends up empty, no
                // dialog is shown, nothing is closed and the method returns true.
                if (CurrentSearch != null)
                {
                    promisedIds = CurrentSearch.RemoveIdsNotFound(promisedIds);
                }

                if (promisedIds.Count > 0)
                {
                    // The saved BrowserAction is used unless the dialog is shown, in which case
                    // the user's choice replaces it.
                    CloseBrowser.Actions action = Settings.BrowserAction;
                    if (!m_ignoreBrowser && Settings.ShowBrowserActionDialog)
                    {
                        CloseBrowser dlg = new CloseBrowser();
                        dlg.Chrome = cpChrome.IsRunning;
                        dlg.InternetExplorer = cpInternetExplorer.IsRunning;
                        dlg.FireFox = cpFireFox.IsRunning;
                        dlg.Opera = cpOpera.IsRunning;
                        dlg.Safari = cpSafari.IsRunning;
                        dlg.ShowDialog();
                        action = dlg.Action;
                    }
                    // Clearing here limits the skip to a single question. When no IDs remain, the
                    // flag stays as it was for the next check.
                    m_ignoreBrowser = false;

                    switch (action)
                    {

                        case CloseBrowser.Actions.CloseWashAndGo:
                            {
                                MainWindow.Handle.Close();
                                return false;
                            }
                        case CloseBrowser.Actions.IgnoreBrowser:
                            {
                                // Only the filtered IDs go on the blacklist, not every ID of the
                                // browser, and the browser keeps running.
                                this.m_searchHelper.Search.TemporaryBlacklistedIds.AddRange(promisedIds);
                                break;
                            }
                        case CloseBrowser.Actions.CloseBrowser:
                            {
                                // Only browsers seen running in the snapshot are killed.
                                if (cpChrome.IsRunning)
                                {
                                    cpChrome.Kill();
                                }

                                if (cpInternetExplorer.IsRunning)
                                {
                                    cpInternetExplorer.Kill();
                                }

                                if (cpFireFox.IsRunning)
                                {
                                    cpFireFox.Kill();
                                }

                                if (cpOpera.IsRunning)
                                {
                                    cpOpera.Kill();
                                }

                                if (cpSafari.IsRunning)
                                {
                                    cpSafari.Kill();
                                }
                                break;
                            }
                    }
                }
            }
            // Reached for the close-browser and ignore choices, for any other action value, and
            // when nothing needed asking.
            return true;
        }

        private void m_backup_StatusChanged(object sender, EventArgs e)
        {

            Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    // Maximum falls back to 100 when BytesCount is zero, so the range never
                    // collapses. An offset outside 1..BytesCount shows as 0. Example: BytesCount
                    // 2000 and offset 500 give Value 500 and 500 / 2000 * 100 = 25 in the text.
                    m_backupProgressBar.Maximum = m_backup.BytesCount > 0 ? m_backup.BytesCount : 100;
                    m_backupProgressBar.Value = m_backup.CurrentBytesOffset > 0 && m_backup.CurrentBytesOffset <= m_backup.BytesCount ? m_backup.CurrentBytesOffset : 0;
                    m_backupInfoText.Text = string.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.back.info.text"), (int)((m_backupProgressBar.Value / m_backupProgressBar.Maximum) * 100));
                }));
        }

        private void m_backup_Finished(object sender, EventArgs e)
        {
            // Swaps the progress bar for a retention message and a settings link, then builds and
            // starts the cleaner within the same dispatch, because startCleaner creates controls.
            Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    m_backupStatus.RemoveStatus(m_backupProgressBar);
                    // SaveBackups 0 and 1 each have their own text. Any other value, for example
                    // 5, is inserted into the third text's format.
                    if (Settings.SaveBackups == 0)
                    {
                        m_backupInfoText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.savebackup.1");
                    }
                    else if (Settings.SaveBackups == 1)
                    {
                        m_backupInfoText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.savebackup.2");
                    }
                    else
                    {
                        m_backupInfoText.Text = string.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.savebackup.3"), Settings.SaveBackups);
                    }

                    m_backupStatus.CurrentStatus = WashAndGo.Controls.Status.StatusTypes.Ready;

                    GuiUtils.Link configLink = new GuiUtils.Link();
                    configLink.Margin = new Thickness(15, 0, 0, 0);
                    configLink.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.backup.config");
                    configLink.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    configLink.Click += (o, args) =>
                    {
                        MainWindow.Handle.GoToSettings();
                    };
                    m_backupStatus.AddStatus(configLink);

                    // On this path the cleaner is created from the backup rather than from the
                    // search.
                    m_cleaner = m_backup.CreateClean(Settings.DeleteMethod, Settings.ProtocolsType, Settings.IsGermanLanguage);
                    startCleaner();
                }));
        }

        /// <summary>
        /// Used by both paths, and m_cleaner must already be set. The bar starts at 0 of 100 until
        /// the first status report sets the real range.
        /// </summary>
        private void startCleaner()
        {
            m_cleanerStatus.Visibility = Visibility.Visible;

            //Cleaner Status
            m_cleanerProgressBar = new ProgressBar();
            m_cleanerProgressBar.MinWidth = 200;
            m_cleanerProgressBar.Value = 0;
            m_cleanerProgressBar.Maximum = 100;
            m_cleanerStatus.AddStatus(m_cleanerProgressBar);

            m_cleanerInfoText = new TextBlock();
            m_cleanerInfoText.Margin = new Thickness(15, 0, 0, 0);
            m_cleanerInfoText.MaxWidth = 500;
            m_cleanerInfoText.TextWrapping = TextWrapping.Wrap;
            m_cleanerStatus.AddStatus(m_cleanerInfoText);

            // Handlers are attached and ScanRegistry is copied from the settings before Start, so
            // the value is in place when the run begins and no early report is lost.
            m_cleaner.StatusChanged += new EventHandler(m_cleaner_StatusChanged);
            m_cleaner.Finished += new EventHandler(m_cleaner_Finished);
            CurrentSearch.ScanRegistry = Settings.ScanRegistry;
            m_cleaner.Start();

            m_cleanerStatus.CurrentStatus = WashAndGo.Controls.Status.StatusTypes.Loading;
        }

        private void m_cleaner_StatusChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    // Percent uses float division: 37 of 200 traces gives 0.185 * 100 = 18.5,
                    // truncated to 18. With zero traces the percent is 0 and Maximum becomes 1, so
                    // the bar still has a positive range.
                    int percent = m_cleaner.TracesToBeDeletedCount > 0 ? (int)(((float)m_cleaner.CurrentOffset / (float)m_cleaner.TracesToBeDeletedCount) * 100) : 0;
                    m_cleanerProgressBar.Maximum = m_cleaner.TracesToBeDeletedCount == 0 ? 1 : m_cleaner.TracesToBeDeletedCount;
                    m_cleanerProgressBar.Value = m_cleaner.CurrentOffset;
                    // While the protocol is being written, a fixed message replaces the percent
                    // text.
                    if (m_cleaner.IsCreatingProtocol)
                    {
                        m_cleanerInfoText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.createing.protocol");
                    }
                    else
                    {
                        m_cleanerInfoText.Text = string.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.traces.cleaned"), percent);
                    }
                }));
        }

        private void m_cleaner_Finished(object sender, EventArgs e)
        {
            // The protocol is created and saved on the thread raising Finished, before the UI
            // dispatch, and its megabyte total feeds the result texts.
            CleanProtocol protocol = m_cleaner.CreateCleanProtocol();
            protocol.Save();

            Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    // The first title is chosen when more than 100 traces or more than 50 MB were
                    // involved. For example, 80 traces with 60 MB still gets the first title; 80
                    // traces with 20 MB gets the second.
                    if (m_cleaner.TracesToBeDeletedCount > 100 || protocol.FileGarbageMegaBytes > 50)
                    {
                        m_resultTitle.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.resultTitle.text");
                    }
                    else
                    {
                        m_resultTitle.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.resultTitle.text2");
                    }
                    // Restoring Clean here ends the null period that reclean started when Force
                    // was set.
                    Clean = new RecleanEventHandler(reclean);
                    m_doneInfoText1.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.doneInfo.text1");
                    // N0 shows no decimals and uses the culture's group separator, so 12345
                    // appears as 12,345 under an English culture.
                    m_doneInfoTextNumber1.Text = String.Format("{0:N0}", m_cleaner.TracesToBeDeletedCount);
                    m_doneInfoText2.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.doneInfo.text2");
                    m_doneInfoTextNumber2.Text = String.Format("{0:N0}", protocol.FileGarbageMegaBytes);
                    m_doneInfoText3.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.doneInfo.text3");
                    m_cleanerStatus.RemoveStatus(m_cleanerProgressBar);
                    m_cleanerStatus.CurrentStatus = WashAndGo.Controls.Status.StatusTypes.Ready;
                    m_cleanerInfoText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.resultTitle.text2");
                    // The ignored-apps panel is shown only when the cleaner reports temporarily
                    // ignored entries.
                    if (m_cleaner.GetTempIgnoredNotes().Count() > 0)
                    {
                        m_ignoredAppsStackPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        m_ignoredAppsStackPanel.Visibility = Visibility.Collapsed;
                    }
                    m_reclean.Visibility = Visibility.Visible;
                    m_doneInfo.Visibility = Visibility.Visible;
                    m_backButton.Visibility = Visibility.Visible;

                    ProtocolsType protocolType = Settings.ProtocolsType;
                    // With no protocol type configured there is nothing to open, so the button is
                    // collapsed.
                    if (protocolType == ProtocolsType.None)
                    {
                        m_protocolButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        m_protocolButton.Visibility = Visibility.Visible;
                    }

                    // Files that could not be removed are scheduled for deletion at restart and
                    // the restart hint is shown. Hidden rather than Collapsed keeps the layout
                    // space when there are none.
                    if (m_cleaner.NotDeletedFiles.Count > 0)
                    {
                        m_cleaner.DeleteNotDeletedFilesOnRestart();
                        m_restartInfo.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        m_restartInfo.Visibility = Visibility.Hidden;
                    }
                }));
        }


        private void m_automationLink_Click(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Handle.GoToAutomation();
        }

        private void m_backButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Handle.GoToOverview();
        }

        private void m_protocolButton_Click(object sender, RoutedEventArgs e)
        {
            // Both candidates come from the backup file path, as path plus .pdf.zip and path plus
            // .txt.zip. The PDF is preferred; when neither exists, the click does nothing.
            string pdfFile = string.Format("{0}.pdf.zip", m_cleaner.Backup.BackupFile.LocalPath);
            string txtFile = string.Format("{0}.txt.zip", m_cleaner.Backup.BackupFile.LocalPath);

            if (System.IO.File.Exists(pdfFile))
            {
                CleanProtocol.OpenZippedProtocol(pdfFile);
            }
            else if (System.IO.File.Exists(txtFile))
            {
                CleanProtocol.OpenZippedProtocol(txtFile);
            }
        }

        private void m_showDeleteList_Click(object sender, MouseButtonEventArgs e)
        {
            // Shows the files the cleaner could not delete.
            StringList dlg = new StringList(m_cleaner.NotDeletedFiles);
            dlg.ShowDialog();
        }

        private void m_restart_Click(object sender, MouseButtonEventArgs e)
        {
            Utils.SystemRestart();
        }

        private void m_reclean_Click(object sender, MouseButtonEventArgs e)
        {
            // A manual rescan never cleans automatically and does not skip the browser question.
            reclean(false);
        }

        /// <summary>
        /// The UI reset and the new search run inside Dispatcher.Invoke, so this can be called
        /// through Clean from a thread other than the UI thread.
        /// </summary>
        void reclean(bool force, bool ignoreBrowser = false)
        {
            m_ignoreBrowser = ignoreBrowser;

            // Clearing Clean while a rescan runs means outside callers cannot start another one.
            // Search_Finished or m_cleaner_Finished set it again.
            Clean = null;
            // With force, Search_Finished starts cleaning on its own once the new search is
            // Done, then clears the flag; without, it waits for the user's click.
            Force = force;
            Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    // Returns the screen to its pre-scan state: every status panel is cleared and
                    // hidden, and every result control is hidden.
                    m_buttons.Visibility = Visibility.Hidden;
                    m_status.Clear();
                    m_cleanerStatus.Visibility = Visibility.Hidden;
                    m_cleanerStatus.Clear();
                    m_backupStatus.Visibility = Visibility.Hidden;
                    m_backupStatus.Clear();
                    m_reclean.Visibility = Visibility.Hidden;
                    m_doneInfo.Visibility = Visibility.Hidden;
                    m_backButton.Visibility = Visibility.Hidden;
                    m_protocolButton.Visibility = Visibility.Hidden;
                    // Assigning CurrentSearch raises CurrentSearchChanged, which runs init and
                    // attaches Search_Finished to the new search's Finished. This must happen
                    // before Start below, or a fast finish would go unseen.
                    CurrentSearch = new WashAndGo.Api.Search(Log.ErrorHandler, "WashAndGo", App.SHREDDER_LOCK, Settings.IsGermanLanguage);
                    // Only checked exceptions are passed on, as their texts.
                    CurrentSearch.SearchExceptions = Settings.SearchExceptions.Where(item => item.IsChecked).Select(item => item.Text).ToArray();
                    CurrentSearch.ScanRegistry = Settings.ScanRegistry;
                    CurrentSearch.Start();
                }));
        }

        private void m_ignoredApps_Click(object sender, MouseButtonEventArgs e)
        {
            // Display names are taken in German or the other language according to the setting.
            List<string> displaynames = m_cleaner.GetTempIgnoredNotes().Select(item => item.GetDisplayName(Settings.IsGermanLanguage)).ToList();
            StringList dlg = new StringList(displaynames);
            dlg.ShowDialog();
        }
    }
}
