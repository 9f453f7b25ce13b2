/*
 * Describes a recurring time for a schedule and provides the window that edits one. Container
 * keeps an hour, a minute and an interval; DailyContainer reads an interval of -1 as every
 * workday, and WeeklyContainer adds a list of weekdays. The Interval window takes an existing
 * container or null and fills its controls from it. When it closes after OK, it builds a fresh
 * container from the controls into CreatedContainer; any other close leaves that property null.
 * Callers therefore read CreatedContainer only after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WashAndGo.Dialog
{
    namespace Schedule
    {
        #region Container
        /// <summary>
        /// Base for schedule times. It records through m_type which subclass it is, so callers can
        /// branch on Type; each subclass sets m_type in its constructor, and the protected
        /// constructor keeps the base from being created on its own.
        /// </summary>
        public abstract class Container
        {
            protected Types m_type;
            public Types Type { get { return m_type; } }

            public enum Types
            {
                Daily,
                Weekly
            }

            protected Container() { }

            private int m_hour;
            private int m_minute;

            public int Hour
            {
                get
                {
                    return m_hour;
                }
                set
                {
                    if (value > 23 && value < 1)
                        throw new FormatException();
                    m_hour = value;
                }
            }
            public int Minute
            {
                get
                {
                    return m_minute;
                }
                set
                {
                    if (value > 59 && value < 0)
                        throw new FormatException();
                    m_minute = value;
                }
            }
            /// <summary>
            /// Its meaning depends on the subclass. For DailyContainer, -1 stands for every workday
            /// and any other value comes from the daily interval control; for WeeklyContainer, it
            /// is the weekly interval control's value.
            /// </summary>
            public int Interval { get; set; }
        }
        #endregion
        #region Daily
        public class DailyContainer : Container
        {
            public DailyContainer()
            {
                m_type = Types.Daily;
            }

            /// <summary>
            /// True only for the sentinel -1 that Window_Closed writes when the workday option is
            /// chosen; for example, an Interval of 1 gives false.
            /// </summary>
            public bool EveryWorkday
            {
                get
                {
                    return Interval == -1;
                }
            }
        }
        #endregion
        #region Weekly
        public class WeeklyContainer : Container
        {
            /// <summary>
            /// Chosen weekdays. The list starts empty, and Window_Closed adds days in
            /// Monday-to-Sunday order, each at most once.
            /// </summary>
            public List<DayOfWeek> Days { get; set; }

            public WeeklyContainer()
            {
                Days = new List<DayOfWeek>();
                m_type = Types.Weekly;
            }
        }
        #endregion
        #region Interval
        /// <summary>
        /// Interaktionslogik für Interval.xaml
        /// </summary>
        public partial class Interval : Window
        {
            /// <summary>
            /// Set in Window_Closed: a new container built from the controls after OK, otherwise
            /// null. It is never the container passed to the constructor.
            /// </summary>
            public Container CreatedContainer { get; set; }

            /// <summary>
            /// Konstruktor der Klasse <see cref="Interval"/>
            /// </summary>
            public Interval(Container cont)
            {
                InitializeComponent();
                // With null, the controls keep their XAML defaults; otherwise they are filled from
                // the container, so the dialog edits an existing schedule.
                if (cont != null)
                {
                    // Branches on Type and casts with as, using the result without a null check,
                    // so Type must match the runtime class; every non-Daily type is handled as
                    // weekly.
                    if (cont.Type == Container.Types.Daily)
                    {
                        DailyContainer dc = cont as DailyContainer;

                        m_radioButtonDaily.IsChecked = true;
                        m_dailyHours.Value = dc.Hour;
                        m_dailyMin.Value = dc.Minute;
                        if (dc.EveryWorkday)
                        {
                            // The interval is set before the workday button is checked because
                            // m_dailyInterval_ValueChanged, when raised, checks the other daily
                            // button, and the reverse order could undo the workday choice. 1 is
                            // shown since -1 is not a real interval.
                            m_dailyInterval.Value = 1;
                            m_radioButtonDailyEveryWorkday.IsChecked = true;
                        }
                        else
                        {
                            m_dailyInterval.Value = dc.Interval;
                            m_radioButtonDailyAll.IsChecked = true;
                        }
                    }
                    else
                    {
                        WeeklyContainer wc = cont as WeeklyContainer;
                        m_radioButtonWeekly.IsChecked = true;
                        m_weeklyHour.Value = wc.Hour;
                        m_weeklyMin.Value = wc.Minute;
                        m_weeklyInterval.Value = wc.Interval;
                        // Only boxes for days in the list are checked, and the rest keep their
                        // XAML state; for Days {Monday, Friday}, the Monday and Friday boxes are
                        // ticked.
                        if (wc.Days.Contains(DayOfWeek.Monday))
                            m_monday.IsChecked = true;
                        if (wc.Days.Contains(DayOfWeek.Tuesday))
                            m_tuesday.IsChecked = true;
                        if (wc.Days.Contains(DayOfWeek.Wednesday))
                            m_wednesday.IsChecked = true;
                        if (wc.Days.Contains(DayOfWeek.Thursday))
                            m_thursday.IsChecked = true;
                        if (wc.Days.Contains(DayOfWeek.Friday))
                            m_friday.IsChecked = true;
                        if (wc.Days.Contains(DayOfWeek.Saturday))
                            m_saturday.IsChecked = true;
                        if (wc.Days.Contains(DayOfWeek.Sunday))
                            m_sunday.IsChecked = true;
                    }
                }
                Settings.LanguageChanged += (e, o) => setLang();
                setLang();
            }

            private void setLang()
            {
                try
                {
                    m_dailyTitle.Text = Settings.Language.GetEntry("dlg.interval.daily.title");
                    m_weeklyTitle.Text = Settings.Language.GetEntry("dlg.interval.weekly.title");
                    m_weeklyAllText.Text = Settings.Language.GetEntry("dlg.interval.all.text");
                    m_weeklyWeeksAt.Text = Settings.Language.GetEntry("dlg.interval.weeks.at");
                    m_mondayText.Text = Settings.Language.GetEntry("dlg.interval.mo");
                    m_tuesdayText.Text = Settings.Language.GetEntry("dlg.interval.di");
                    m_wednesdayText.Text = Settings.Language.GetEntry("dlg.interval.mi");
                    m_thursdayText.Text = Settings.Language.GetEntry("dlg.interval.do");
                    m_fridayText.Text = Settings.Language.GetEntry("dlg.interval.fr");
                    m_saturdayText.Text = Settings.Language.GetEntry("dlg.interval.sa");
                    m_sundayText.Text = Settings.Language.GetEntry("dlg.interval.so");
                    m_saveText.Text = Settings.Language.GetEntry("dlg.interval.save");
                    m_cancelText.Text = Settings.Language.GetEntry("dlg.interval.cancel");
                    m_workdayText.Text = Settings.Language.GetEntry("dlg.interval.workday");
                    m_dailyAllText.Text = Settings.Language.GetEntry("dlg.interval.daily.all");
                    m_dailyTime.Text = Settings.Language.GetEntry("dlg.interval.time");
                    m_weeklytimeText.Text = Settings.Language.GetEntry("dlg.interval.time");
                    m_dailyDaysText.Text = Settings.Language.GetEntry("dlg.interval.days");
                }
                catch { }
            }

            /// <summary>
            /// Editing the daily interval selects m_radioButtonDailyAll, so the typed interval is
            /// the one saved; any exception here is ignored.
            /// </summary>
            private void m_dailyInterval_ValueChanged(object sender, EventArgs e)
            {
                try
                {
                    m_radioButtonDailyAll.IsChecked = true;
                }
                catch { }
            }

            private void Window_Closed(object sender, EventArgs e)
            {
                // Closing via Cancel or without any button leaves DialogResult false or null, and
                // both give a null result.
                if (!(DialogResult ?? false))
                {
                    CreatedContainer = null;
                    return;
                }

                if (m_radioButtonDaily.IsChecked ?? false)
                {
                    DailyContainer dc = new DailyContainer();
                    // Example: the workday option at 7:30 gives Interval -1, Hour 7 and Minute 30,
                    // and EveryWorkday is then true.
                    if (m_radioButtonDailyEveryWorkday.IsChecked ?? false)
                        dc.Interval = -1;
                    else
                        dc.Interval = m_dailyInterval.Value;
                    dc.Hour = m_dailyHours.Value;
                    dc.Minute = m_dailyMin.Value;
                    CreatedContainer = dc;
                }
                else if (m_radioButtonWeekly.IsChecked ?? false)
                {
                    WeeklyContainer wc = new WeeklyContainer();
                    wc.Interval = m_weeklyInterval.Value;
                    // Each checked box adds its day once, in Monday-to-Sunday order; with no box
                    // checked, Days stays empty.
                    if (m_monday.IsChecked ?? false)
                        wc.Days.Add(DayOfWeek.Monday);
                    if (m_tuesday.IsChecked ?? false)
                        wc.Days.Add(DayOfWeek.Tuesday);
                    if (m_wednesday.IsChecked ?? false)
                        wc.Days.Add(DayOfWeek.Wednesday);
                    if (m_thursday.IsChecked ?? false)
                        wc.Days.Add(DayOfWeek.Thursday);
                    if (m_friday.IsChecked ?? false)
                        wc.Days.Add(DayOfWeek.Friday);
                    if (m_saturday.IsChecked ?? false)
                        wc.Days.Add(DayOfWeek.Saturday);
                    if (m_sunday.IsChecked ?? false)
                        wc.Days.Add(DayOfWeek.Sunday);
                    wc.Hour = m_weeklyHour.Value;
                    wc.Minute = m_weeklyMin.Value;
                    CreatedContainer = wc;
                }
                else
                {
                    // With neither mode selected, no container is produced even though OK was
                    // pressed.
                    CreatedContainer = null;
                }
            }

            private void m_okay_Click(object sender, RoutedEventArgs e)
            {
                // Setting DialogResult to true closes the window, and Window_Closed then reads it
                // to decide whether to build a container.
                DialogResult = true;
            }

            private void m_cancel_Click(object sender, RoutedEventArgs e)
            {
                DialogResult = false;
            }

            private void Window_Closed_1(object sender, EventArgs e)
            {

            }
        }
        #endregion
    }
}
