using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Controls
{
    /// <summary>
    /// A titled panel of status elements with a busy state: while Loading the title reads
    /// TitleWait (when set) and a busy bar runs; Ready shows a tick.
    /// </summary>
    public partial class Status : UserControl
    {
        public enum StatusTypes { None, Ready, Loading }

        // Never empty: callers replace its first character (the step number).
        private string m_titleNormal = " ";
        private string m_titleWait = string.Empty;
        private StatusTypes m_currentStatus = StatusTypes.None;

        public Status()
        {
            InitializeComponent();
            update();
        }

        public string TitleNormal
        {
            get { return m_titleNormal; }
            set { m_titleNormal = string.IsNullOrEmpty(value) ? " " : value; update(); }
        }

        public string TitleWait
        {
            get { return m_titleWait; }
            set { m_titleWait = value ?? string.Empty; update(); }
        }

        public StatusTypes CurrentStatus
        {
            get { return m_currentStatus; }
            set { m_currentStatus = value; update(); }
        }

        public void AddStatus(UIElement element)
        {
            m_items.Children.Add(element);
        }

        public void RemoveStatus(UIElement element)
        {
            m_items.Children.Remove(element);
        }

        public void Clear()
        {
            m_items.Children.Clear();
        }

        private void update()
        {
            bool loading = m_currentStatus == StatusTypes.Loading;
            m_title.Text = loading && m_titleWait.Length > 0 ? m_titleWait : m_titleNormal;
            m_busy.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
            m_ready.Visibility = m_currentStatus == StatusTypes.Ready ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
