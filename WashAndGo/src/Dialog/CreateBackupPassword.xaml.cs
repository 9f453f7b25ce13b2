/*
 * Asks the user twice for a new backup password and stores it in Settings.BackupPassword only when
 * both entries match and are not blank. SetPassword is the entry point: if a backup password
 * already exists, the user must first confirm it through EnterPassword. The dialog's result comes
 * back as a bool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WashAndGo.Api;

namespace WashAndGo.Dialog
{
    /// <summary>
    /// Interaktionslogik für CreateBackupPassword.xaml
    /// </summary>
    public partial class CreateBackupPassword : Window
    {
        public CreateBackupPassword()
        {
            InitializeComponent();
            // Re-applies the texts whenever the language changes, and the direct call fills them
            // for the current language now.
            Settings.LanguageChanged += (e, o) => setLang();
            setLang();
        }

        #region Lang

        private void setLang()
        {
            // If a lookup throws, the labels not yet assigned keep their previous text and the
            // exception is ignored.
            try
            {
                m_passwordText.Text = Settings.Language.GetEntry("dlg.createbackuppw.1");
                m_passwordText2.Text = Settings.Language.GetEntry("dlg.createbackuppw.2");
                m_cancelText.Text = Settings.Language.GetEntry("dlg.createbackuppw.cancel");
                m_okayText.Text = Settings.Language.GetEntry("dlg.createbackuppw.okay");
            }
            catch { }
        }

        #endregion

        private void m_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void m_okay_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(m_password.Password))
            {
                MessageBox.Show(Settings.Language.GetEntry("msg.enter.password"), Settings.Language.GetEntry("msgtitle.password.is.empty"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (m_password.Password != m_password2.Password)
            {
                MessageBox.Show(Settings.Language.GetEntry("msg.password.not.equal"), Settings.Language.GetEntry("msgtitle.password.repetition"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            Settings.BackupPassword = m_password.Password;
            DialogResult = true;
        }

        public static bool SetPassword()
        {
            bool res = false;
            // Short-circuit: AskForPassword runs only when a password is already set, so
            // first-time setup skips confirmation. A failed confirmation returns false without
            // showing the dialog.
            if (!Settings.HasBackupPassword || EnterPassword.AskForPassword(Settings.BackupPassword))
            {
                CreateBackupPassword cp = new CreateBackupPassword();
                res = cp.ShowDialog().HasValue ? cp.DialogResult.Value : false;
            }
            return res;
        }

    }
}
