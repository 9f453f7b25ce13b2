/*
 * Settings page for choosing how automatic cleaning runs: on startup, on an own schedule, in the
 * background, on idle, or not at all. On load it copies the stored Settings values into the radio
 * buttons and checkboxes. Each Checked handler writes the chosen mode back to Settings and calls
 * checkSelection so the radio buttons and the warning match what was stored. The schedule summary
 * is built on a thread-pool thread from Settings.AutoCleaningOwnTiming and handed back to the UI
 * through the Dispatcher. All texts come from Settings.Language and are refreshed whenever
 * LanguageChanged fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using GuiUtils;
using WashAndGo.Dialog.Schedule;

namespace WashAndGo.Forms
{
    /// <summary>
    /// Interaction logic for Automation.xaml
    /// </summary>
    public partial class Automation : UserControl
    {
        #region Constructors

        public Automation()
        {
            InitializeComponent();

            // The subscription keeps labels in step with later language switches, while the direct
            // setLang call covers the language active at construction.
            Settings.LanguageChanged += new EventHandler((e, o) => { setLang(); });
            setLang();
        }

        private void setLang()
        {
            // One failing lookup skips all remaining assignments, so those labels keep their
            // previous text.
            try
            {
                m_title.Text = Settings.Language.GetEntry("dlg.forms.auto.title");
                m_warningText.Text = Settings.Language.GetEntry("dlg.forms.auto.warning");
                m_autoStartupTitle.Text = Settings.Language.GetEntry("dlg.forms.auto.autostartup.title");
                m_autoStartupText.Text = Settings.Language.GetEntry("dlg.forms.auto.autostartup.text");
                m_ownScheduleTitle.Text = Settings.Language.GetEntry("dlg.forms.auto.ownschedule.title");
                m_ownScheduleText.Text = Settings.Language.GetEntry("dlg.forms.auto.ownschedule.text");
                m_timingLink.Text = Settings.Language.GetEntry("dlg.forms.auto.timing.link");
                m_backgroundTitle.Text = Settings.Language.GetEntry("dlg.forms.auto.background.title");
                m_backgroundText.Text = Settings.Language.GetEntry("dlg.forms.auto.background.text");
                m_showBallonTipsText.Text = Settings.Language.GetEntry("dlg.forms.auto.showballontips.text");
                m_idleTitle.Text = Settings.Language.GetEntry("dlg.forms.auto.idle.title");
                m_idleText.Text = Settings.Language.GetEntry("dlg.forms.auto.idle.text");
                m_noneTitle.Text = Settings.Language.GetEntry("dlg.forms.auto.none.title");
                m_noneText.Text = Settings.Language.GetEntry("dlg.forms.auto.none.text");
                m_AutoCleaningForceTitle.Text = Settings.Language.GetEntry("dlg.forms.auto.autocleaningforce.title");
                m_AutoCleaningForceText.Text = Settings.Language.GetEntry("dlg.forms.auto.autocleaningforce.text");

                m_buyTitle.Text = Settings.Language.GetEntry("dlg.buy.title");
                m_buyInfo1.Text = Settings.Language.GetEntry("dlg.buy.info1");
                m_buyInfo2.Text = Settings.Language.GetEntry("dlg.buy.info2");
                m_buyInfo3.Text = Settings.Language.GetEntry("dlg.buy.info3");
            }
            catch { }
        }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The Checked handlers fired by checkSelection mostly compare against the stored mode
            // first, so re-checking the stored mode writes nothing back.
            checkSelection();
            setScheduleText();

            m_AutoCleaningForce.IsChecked = Settings.AutoCleaningForce;
            m_showBallonTips.IsChecked = Settings.ShowBalloonTips;

            // The buy panel shows only when App.UseAutomation is false; Hidden keeps its layout
            // space, unlike Collapsed.
            if (App.UseAutomation)
            {
                m_buyGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                m_buyGrid.Visibility = Visibility.Visible;
            }
        }

        private void checkSelection()
        {
            // The warning is reset first so it ends up visible only in the fallback branch, which
            // also catches any AutoCleaning value other than the four named modes.
            m_warning.Visibility = Visibility.Hidden;
            if(Settings.AutoCleaning == Settings.AutoClean.OnStartup)
                m_autoStartup.IsChecked = true;
            else if (Settings.AutoCleaning == Settings.AutoClean.OwnSchedule)
                m_ownSchedule.IsChecked = true;
            else if (Settings.AutoCleaning == Settings.AutoClean.InBackground)
                m_background.IsChecked = true;
            else if (Settings.AutoCleaning == Settings.AutoClean.OnIdle)
                m_idle.IsChecked = true;
            else
            {
                m_none.IsChecked = true;
                m_warning.Visibility = Visibility.Visible;
            }
        }

        private void setScheduleText()
        {
            // The text is assembled off the UI thread; only the final assignment to m_scheduleText
            // goes through the Dispatcher, since WPF controls may only be touched on their owning
            // thread.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                string result = string.Empty;

                // Any exception replaces the whole text with the "none" entry. This includes a
                // null container, which passes both type tests and then fails at container.Hour.
                try
                {
                    Container container = Settings.AutoCleaningOwnTiming;
                    // A container that is neither daily nor weekly gets only the clock part
                    // appended below.
                    if (container is DailyContainer)
                    {
                        DailyContainer dailyContainer = container as DailyContainer;
                        // A work-day schedule ignores Interval entirely.
                        if (dailyContainer.EveryWorkday)
                        {
                            result = Settings.Language.GetEntry("dlg.interval.workday");
                        }
                        else
                        {
                            if (dailyContainer.Interval == 1)
                            {
                                result = Settings.Language.GetEntry("dlg.interval.every.day");
                            }
                            else
                            {
                                // For Interval 3, the value 3 is passed as the entry's first
                                // format argument.
                                result = String.Format(Settings.Language.GetEntry("dlg.interval.every.x.day"), dailyContainer.Interval);
                            }
                        }
                    }
                    else if (container is WeeklyContainer)
                    {
                        WeeklyContainer weeklyContainer = container as WeeklyContainer;

                        if (weeklyContainer.Interval == 1)
                        {
                            result = Settings.Language.GetEntry("dlg.interval.every");
                        }
                        else
                        {
                            result = String.Format(Settings.Language.GetEntry("dlg.interval.every.x"), weeklyContainer.Interval);
                        }

                        // With three days, i=0 appends ", " (0+2<3), i=1 appends " & " (1+2==3)
                        // and i=2 appends nothing, giving "A, B & C". A single day gets no
                        // separator.
                        for (int i = 0; i < weeklyContainer.Days.Count; i++)
                        {
                            result += @" " + dayOfWeekToString(weeklyContainer.Days[i]);
                            if (i + 2 < weeklyContainer.Days.Count)
                            {
                                result += ", ";
                            }
                            else if (i + 2 == weeklyContainer.Days.Count)
                            {
                                result += " & ";
                            }
                        }
                    }
                    // The clock part is added for every container type, with Hour and Minute as
                    // the first and second format arguments.
                    result += String.Format(Settings.Language.GetEntry("dlg.interval.clock"), container.Hour, container.Minute);
                }
                catch
                {
                    result = Settings.Language.GetEntry("dlg.interval.none");
                }

                // Invoke blocks the pool thread until the UI thread has set the text, which wraps
                // result in the schedule entry.
                this.Dispatcher.Invoke(new System.Threading.ThreadStart(() => { m_scheduleText.Text = String.Format(Settings.Language.GetEntry("dlg.interval.schedule"), result); }));
            });
        }

        private string dayOfWeekToString(DayOfWeek value)
        {
            // Any value not matched from Monday to Saturday, in practice Sunday, falls through to
            // the last branch.
            if (value == DayOfWeek.Monday)
                return Settings.Language.GetEntry("dlg.interval.mo");
            else if (value == DayOfWeek.Tuesday)
                return Settings.Language.GetEntry("dlg.interval.di");
            else if (value == DayOfWeek.Wednesday)
                return Settings.Language.GetEntry("dlg.interval.mi");
            else if (value == DayOfWeek.Thursday)
                return Settings.Language.GetEntry("dlg.interval.do");
            else if (value == DayOfWeek.Friday)
                return Settings.Language.GetEntry("dlg.interval.fr");
            else if (value == DayOfWeek.Saturday)
                return Settings.Language.GetEntry("dlg.interval.sa");
            else
                return Settings.Language.GetEntry("dlg.interval.so");
        }

        private void m_autoStartup_Checked(object sender, RoutedEventArgs e)
        {
            // The guard stops the handler from rewriting the setting when checkSelection or load
            // re-checks the mode that is already stored.
            if (Settings.AutoCleaning != Settings.AutoClean.OnStartup)
            {
                Settings.AutoCleaning = Settings.AutoClean.OnStartup;
                checkSelection();
            }
        }

        private void m_ownSchedule_Checked(object sender, RoutedEventArgs e)
        {
            // A failed read of the stored schedule is treated the same as having no schedule.
            Container container = null;
            try
            {
                container = Settings.AutoCleaningOwnTiming;
            }
            catch { }

            // The Interval dialog opens only when no schedule exists. The mode switches to
            // OwnSchedule only if the dialog returns true with a container; on cancel the old mode
            // stays and checkSelection re-checks its radio button.
            if (container == null)
            {
                // container is always null in this branch, so the dialog starts empty.
                Interval interval = new Interval(container);
                if (interval.ShowDialog() == true && interval.CreatedContainer != null)
                {
                    Settings.AutoCleaningOwnTiming = interval.CreatedContainer;
                    Settings.AutoCleaning = Settings.AutoClean.OwnSchedule;
                }
            }
            else
            {
                Settings.AutoCleaning = Settings.AutoClean.OwnSchedule;
            }

            checkSelection();
        }

        private void m_none_Checked(object sender, RoutedEventArgs e)
        {
            if (Settings.AutoCleaning != Settings.AutoClean.None)
            {
                Settings.AutoCleaning = Settings.AutoClean.None;
                checkSelection();
            }
        }

        private void m_background_Checked(object sender, RoutedEventArgs e)
        {
            if (Settings.AutoCleaning != Settings.AutoClean.InBackground)
            {
                Settings.AutoCleaning = Settings.AutoClean.InBackground;
                checkSelection();
            }
        }

        /// <summary>
        /// The force flag has no guard and is written on every toggle; checkSelection then re-syncs
        /// the mode radio buttons.
        /// </summary>
        private void m_AutoCleaningForce_Checked(object sender, RoutedEventArgs e)
        {
            Settings.AutoCleaningForce = true;
            checkSelection();
        }

        private void m_AutoCleaningForce_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.AutoCleaningForce = false;
            checkSelection();
        }

        private void m_timingLink_Click(object sender, MouseButtonEventArgs e)
        {
            Container container = null;
            try
            {
                container = Settings.AutoCleaningOwnTiming;
            }
            catch { }

            // Unlike m_ownSchedule_Checked, the link always opens the dialog, seeded with the
            // current schedule or null, and changes only the timing, not the mode.
            Interval interval = new Interval(container);
            if (interval.ShowDialog() == true && interval.CreatedContainer != null)
            {
                Settings.AutoCleaningOwnTiming = interval.CreatedContainer;
            }

            // The summary is rebuilt even when the dialog was cancelled.
            setScheduleText();
            checkSelection();
        }

        private void m_idle_Checked(object sender, RoutedEventArgs e)
        {
            if (Settings.AutoCleaning != Settings.AutoClean.OnIdle)
            {
                Settings.AutoCleaning = Settings.AutoClean.OnIdle;
                checkSelection();
            }
        }

        /// <summary>
        /// Balloon-tip changes persist immediately, with no further refresh.
        /// </summary>
        private void m_showBallonTips_Checked(object sender, RoutedEventArgs e)
        {
            Settings.ShowBalloonTips = true;
        }

        private void m_showBallonTips_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.ShowBalloonTips = false;
        }

        private void buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String buyLink = Settings.Language.GetEntry("dlg.buy.link");
                // The coupon parameter is appended with "&", so the link entry is expected to
                // already contain a query string. Any failure, such as no handler for the URL, is
                // shown in a message box.
                Process.Start(String.Format("{0}&coupon=upgradeoffer", buyLink));
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        #endregion
    }
}
