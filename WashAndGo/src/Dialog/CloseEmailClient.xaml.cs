/*
 * Shows a modal window that asks what to do about a running email client: ignore it, close it, or
 * close WashAndGo itself. Each button handler records the choice in the instance's Action property
 * and in Settings.EmailClientAction, then sets DialogResult, which ends ShowDialog. The show-again
 * checkbox's Checked and Unchecked handlers copy its state into
 * Settings.ShowEmailClientActionDialog. The three client flags keep their selected state in the
 * opacity of an on-screen element rather than in a field.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WashAndGo.Dialog
{
    /// <summary>
    /// Interaktionslogik für CloseEmailClient.xaml
    /// </summary>
    public partial class CloseEmailClient : Window
    {
        public enum Actions { IGNORE_EMAIL_CLIENT, CLOSE_EMAIL_CLIENT, CLOSE_WASH_AND_GO };
        /// <summary>
        /// This list is static, so every dialog instance shares it for the life of the process, and
        /// the getter hands out the list itself, so callers can change it.
        /// </summary>
        static readonly List<long> _ignoredEmailCleanerIds = new List<long>();
        public static List<long> IgnoredEmailCleanerIds { get { return _ignoredEmailCleanerIds; } }
        public bool Thunderbird
        {
            // The opacity is the only storage for this flag: exactly 1.0 reads as selected, and
            // any other value, including the 0.3 the setter uses, reads as not selected.
            get { return m_thunderbird.Opacity == 1.0; }
            set { if (value) m_thunderbird.Opacity = 1.0; else { m_thunderbird.Opacity = .3; } }
        }
        public bool Outlook
        {
            get { return m_outlook.Opacity == 1.0; }
            set { if (value) m_outlook.Opacity = 1.0; else { m_outlook.Opacity = .3; } }
        }
        public bool OeWinMail
        {
            get { return m_oeWinMail.Opacity == 1.0; }
            // OeWinMail can only be highlighted while Outlook is not, so the order of assignment
            // matters: setting Outlook = true and then OeWinMail = true leaves OeWinMail at 0.3,
            // and its getter returns false.
            set { if (value && !Outlook) m_oeWinMail.Opacity = 1.0; else { m_oeWinMail.Opacity = .3; } }
        }
        public Actions Action { get; private set; }
        public CloseEmailClient()
        {           
            // This default means a window closed without pressing any button still reports
            // IGNORE_EMAIL_CLIENT.
            Action = Actions.IGNORE_EMAIL_CLIENT;
            InitializeComponent();
            Settings.LanguageChanged += delegate(object e, EventArgs o) { SetLang(); };
            // The handler above only fires on later language changes, so the texts are filled once
            // here.
            SetLang();
            m_showEmailClientActions.IsChecked = Settings.ShowEmailClientActionDialog;
            
        }

        private void SetLang()
        {
            // Any failure in the language lookup is swallowed, and any labels not yet assigned
            // keep their previous text.
            try
            {
                m_title.Text = Settings.Language.GetEntry("dlg.closeeml.title");
                m_info.Text = Settings.Language.GetEntry("dlg.closeeml.info");
                m_closeEmlAppsText.Text = Settings.Language.GetEntry("dlg.closebrowser.close.eml");
                m_ignoreEmailAppsText.Text = Settings.Language.GetEntry("dlg.closebrowser.ignore.eml");
                m_showAgainText.Text = Settings.Language.GetEntry("dlg.closeeml.show.again");
            }
            catch (Exception)
            {
            }
        }

        private void MCloseWashAndGoClick(object sender, RoutedEventArgs e)
        {
            Action = Actions.CLOSE_WASH_AND_GO;
            // Unlike the other two buttons, this one checks the show-again box again.
            m_showEmailClientActions.IsChecked = true;
            Settings.EmailClientAction = Actions.CLOSE_WASH_AND_GO;
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }


        private void MIgnoreEmailClientClick(object sender, RoutedEventArgs e)
        {
            Action = Actions.IGNORE_EMAIL_CLIENT;
            Settings.EmailClientAction = Actions.IGNORE_EMAIL_CLIENT;
            DialogResult = true;
        }
        private void MCloseEmailClientClick(object sender, RoutedEventArgs e)
        {
            Action = Actions.CLOSE_EMAIL_CLIENT;
            Settings.EmailClientAction = Actions.CLOSE_EMAIL_CLIENT;
            DialogResult = true;
        }

        private void MShowEmailClientActionsChecked(object sender, RoutedEventArgs e)
        {
            // The checkbox and the setting stay in step in both directions, so unchecking it stops
            // the dialog from being requested.
            Settings.ShowEmailClientActionDialog = true;
        }

        private void MShowEmailClientActionsUnchecked(object sender, RoutedEventArgs e)
        {
            Settings.ShowEmailClientActionDialog = false;
        }
    }
}
