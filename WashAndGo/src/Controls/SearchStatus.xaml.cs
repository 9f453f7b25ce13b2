/*
 * Shows search progress: the current application, files, traces and size as plain texts, a running
 * indicator, and a checked-files counter that counts up smoothly. Callers set CheckedCount; a
 * System.Timers.Timer moves _displayedCount toward it on a pool thread and writes the number
 * through the dispatcher. The timer and the LanguageChanged subscription start in the constructor,
 * stop on Unloaded and restart on Loaded.
 */
using System;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Controls
{
    /// <summary>
    /// Interaction logic for SearchStatus.xaml
    /// </summary>
    public partial class SearchStatus : UserControl
    {
        /// <summary>
        /// Milliseconds between ticks while the display is in sync; SHORT_INTERVAL applies while it
        /// catches up.
        /// </summary>
        private const double LONG_INTERVAL = 200;
        private const double SHORT_INTERVAL = 20;
        /// <summary>
        /// The value currently shown, written only by UpdateCount; _checkedCount is the target set
        /// through CheckedCount.
        /// </summary>
        private long _displayedCount;
        private long _checkedCount;
        private readonly System.Timers.Timer _timer;

        public string CurrentApplication
        {
            get
            {
                return m_currentApplication.Text;
            }
            set
            {
                m_currentApplication.Text = value;
            }
        }

        /// <summary>
        /// Only stores the target; the text changes on a later timer tick.
        /// </summary>
        public long CheckedCount
        {
            get
            {
                return _checkedCount;
            }
            set
            {
                _checkedCount = value;
            }
        }

        public string Files
        {
            get
            {
                return m_files.Text;
            }
            set
            {
                m_files.Text = value;
            }
        }

        public string Traces
        {
            get
            {
                return m_traces.Text;
            }
            set
            {
                m_traces.Text = value;
            }
        }

        public string Size
        {
            get
            {
                return m_size.Text;
            }
            set
            {
                m_size.Text = value;
            }
        }

        /// <summary>
        /// Kept in the visibility of the m_running element rather than in a field.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return m_running.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value == true)
                {
                    m_running.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    m_running.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public SearchStatus()
        {
            InitializeComponent();

            EventHandler langHandler = (e, o) => { setLang(); };
            Settings.LanguageChanged += langHandler;

            setLang();

            // Update Check Counter
            _timer = new System.Timers.Timer(LONG_INTERVAL);
            _timer.Elapsed += UpdateCount;
            _timer.Start();

            // The running timer and the static event hold this control; both are let go while it is
            // out of the tree, so a discarded control can be freed, and taken up again on return.
            Unloaded += (s, e) => { _timer.Stop(); Settings.LanguageChanged -= langHandler; };
            // The Enabled check skips the first Loaded after construction, where the timer already
            // runs and the handler is already added, so the handler is not added twice.
            Loaded += (s, e) =>
            {
                if (!_timer.Enabled)
                {
                    Settings.LanguageChanged += langHandler;
                    setLang();
                    _timer.Start();
                }
            };
        }

        /// <summary>
        /// Unhooks UpdateCount when the control is collected.
        /// </summary>
        ~SearchStatus ()
        {
            _timer.Stop();
            _timer.Elapsed -= UpdateCount;
        }

        private void UpdateCount(object sender, ElapsedEventArgs e)
        {
            // No update necessary?
            if (_checkedCount == _displayedCount)
            {
                // Slow down update rate
                if (_timer.Interval < LONG_INTERVAL)
                {
                    _timer.Interval = LONG_INTERVAL;
                }
                return;
            }

            // Reset update rate
            if (_timer.Interval >= LONG_INTERVAL)
            {
                // Lowered to 20 ms only when the interval is at 200, so it changes once per
                // catch-up.
                _timer.Interval = SHORT_INTERVAL;
            }

            // Slow down increase steps
            long increase = (_checkedCount - _displayedCount) / 50;

            // Abort slow down if increment is to low
            if (increase > -100 && increase < 100)
            {
                // A step under 100 means a gap under 5,000 (4,999 / 50 = 99), and the display then
                // jumps to the target. For example, counting from 0 to 10,000 adds 200, then 196,
                // and so on until the gap falls below 5,000.
                _displayedCount = _checkedCount;
            }
            else if (Math.Max(_checkedCount - _displayedCount, _displayedCount - _checkedCount) > 300000)
            {
                // Just sync values if there are large differences
                _displayedCount = _checkedCount;
            }
            else
            {
                // Adds one fiftieth of the gap; the step is negative when the target dropped, so
                // the display also counts down.
                _displayedCount += increase;
            }

            // Update
            ShowDisplayedText(_displayedCount);
        }

        /// <summary>
        /// Invoke blocks the timer thread until the UI thread has set the text. N0 groups thousands
        /// in the current culture, so 1234567 shows as 1,234,567 in English.
        /// </summary>
        private void ShowDisplayedText(long displayedCount)
        {
            this.Dispatcher.Invoke(new ThreadStart(() =>
                {
                    m_checkedCount.Text = string.Format("{0:N0}", displayedCount);
                }));
        }

        private void setLang()
        {
            try
            {
                // A failed lookup leaves the remaining labels as they were.
                m_scanningText.Text = Settings.Language.GetEntry("searchstatus.scanning.text");
                m_filesChecked.Text = Settings.Language.GetEntry("searchstatus.files.checked");
                m_tracesText.Text = Settings.Language.GetEntry("searchstatus.traces.text");
                m_filesText.Text = Settings.Language.GetEntry("searchstatus.files.text");
            }
            catch
            {
            }

        }
    }

}
