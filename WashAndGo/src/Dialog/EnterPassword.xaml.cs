/*
 * Asks for a password and accepts it only if it matches an expected value captured when the dialog
 * is built. The constructor that takes a string uses that value and keeps its labels in step with
 * language changes. The parameterless one reads Settings.Password and sets no labels. A wrong
 * entry shows an error and leaves the dialog open, so only Cancel or closing the window returns
 * false. Each AskForPassword overload wraps construction and ShowDialog into a plain bool.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Dialog
{
    /// <summary>
    /// Interaktionslogik für EnterPassword.xaml
    /// </summary>
    public partial class EnterPassword : Window
    {
        /// <summary>
        /// Captured once, so changing Settings.Password while the dialog is open does not change
        /// what is accepted.
        /// </summary>
        private string m_correctPassword;
        




        public EnterPassword(string correctPassword)
        {
            m_correctPassword = correctPassword;
            InitializeComponent();
            // Removed on close, so the static event does not keep a closed dialog alive.
            EventHandler langHandler = delegate(object e, EventArgs o) { setLang(); };
            Settings.LanguageChanged += langHandler;
            // Unsubscribing works only because the same delegate instance held in langHandler is
            // passed; a new anonymous delegate would not match.
            Closed += delegate(object e, EventArgs o) { Settings.LanguageChanged -= langHandler; };
            setLang();
        }

        private void setLang()
        {
            try
            {
                m_enterPasswordText.Text = Settings.Language.GetEntry("dlg.enterpw.title");
                m_cancelText.Text = Settings.Language.GetEntry("dlg.enterpw.cancel");
                m_okayText.Text = Settings.Language.GetEntry("dlg.enterpw.okay");
            }
            catch
            {
            }
        }

        public EnterPassword()
        {
            // This constructor calls no setLang and does not subscribe to LanguageChanged, so its
            // labels are not set from Settings.Language.
            m_correctPassword = Settings.Password;
            InitializeComponent();
        }
        private void m_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }


        private void m_okay_Click(object sender, RoutedEventArgs e)
        {
            // This is an exact, case-sensitive match. On success the window closes with true, and
            // on failure it stays open after the message box.
            if (m_password.Password == m_correctPassword)
            {
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show(Settings.Language.GetEntry("msg.bad.password2"),
                    Settings.Language.GetEntry("msgtitle.bad.password"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }



        public static bool AskForPassword(string correctPassword)
        {
            EnterPassword dlg = new EnterPassword(correctPassword);
            bool? result = dlg.ShowDialog();
            // A null result counts as refusal, the same as Cancel.
            if (!result.HasValue)
                return false;
            else
                return dlg.DialogResult.Value;
        }

        public static bool AskForPassword()
        {
            EnterPassword dlg = new EnterPassword();
            bool? result = dlg.ShowDialog();

            if (!result.HasValue)
                return false;
            else
                return dlg.DialogResult.Value;
        }

    }
}
