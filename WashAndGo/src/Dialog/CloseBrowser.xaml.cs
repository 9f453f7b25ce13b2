/*
 * Asks whether to close running browsers or ignore them. Each of the five browser flags is kept
 * only as its icon's opacity, 1 when set and 0.3 when clear. The two buttons record the choice in
 * Action and close the dialog with a true result. The checkbox writes the show-again setting at
 * once, and the texts follow the current language, updating when it changes.
 */
using System;
using System.Windows;

namespace WashAndGo.Dialog
{
    public partial class CloseBrowser : Window
    {
        public bool FireFox
        {
            // Any opacity other than exactly 1, including one set from elsewhere, reads as false.
            get { return m_firefox.Opacity == 1d; }
            set { m_firefox.Opacity = value ? 1d : 0.3; }
        }

        public bool InternetExplorer
        {
            get { return m_ie.Opacity == 1d; }
            set { m_ie.Opacity = value ? 1d : 0.3; }
        }

        public bool Chrome
        {
            get { return m_chrome.Opacity == 1d; }
            set { m_chrome.Opacity = value ? 1d : 0.3; }
        }

        public bool Opera
        {
            get { return m_opera.Opacity == 1d; }
            set { m_opera.Opacity = value ? 1d : 0.3; }
        }

        public bool Safari
        {
            get { return m_safari.Opacity == 1d; }
            set { m_safari.Opacity = value ? 1d : 0.3; }
        }

        /// <summary>
        /// Preset to IgnoreBrowser before the window loads, so closing it without a button leaves
        /// that value and ShowDialog does not return true.
        /// </summary>
        public Actions Action { get; private set; }

        public CloseBrowser()
        {
            Action = Actions.IgnoreBrowser;
            InitializeComponent();
            // Setting IsChecked to true here raises the Checked handler, which writes the same
            // value back to Settings.
            m_showBrowserActions.IsChecked = Settings.ShowBrowserActionDialog;
            // Removed on close, so the static event does not keep a closed window alive.
            EventHandler langHandler = (s, e) => setLang();
            Settings.LanguageChanged += langHandler;
            Closed += (s, e) => Settings.LanguageChanged -= langHandler;
            setLang();
        }

        private void setLang()
        {
            // Any exception from the lookups stops the update and is swallowed, leaving the
            // remaining texts unchanged.
            try
            {
                m_title.Text = Settings.Language.GetEntry("dlg.closebrowser.title");
                m_info.Text = Settings.Language.GetEntry("dlg.closebrowser.info");
                m_closeBrowserText.Text = Settings.Language.GetEntry("dlg.closebrowser.close.browser");
                m_ignoreBrowserText.Text = Settings.Language.GetEntry("dlg.closebrowser.ignore.browser");
                m_showAgainText.Text = Settings.Language.GetEntry("dlg.closebrowser.show.again");
            }
            catch
            {
            }
        }

        private void m_ignoreBrowser_Click(object sender, RoutedEventArgs e)
        {
            Action = Actions.IgnoreBrowser;
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        private void m_closeBrowser_Click(object sender, RoutedEventArgs e)
        {
            Action = Actions.CloseBrowser;
            DialogResult = true;
        }

        private void m_showBrowserActions_Checked(object sender, RoutedEventArgs e)
        {
            Settings.ShowBrowserActionDialog = true;
        }

        private void m_showBrowserActions_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.ShowBrowserActionDialog = false;
        }

        public enum Actions
        {
            IgnoreBrowser = 0,
            CloseBrowser = 1,
            CloseWashAndGo = 2,
        }
    }
}
