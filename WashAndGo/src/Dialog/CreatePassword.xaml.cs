/*
 * Lets the user set an application password by typing it twice; the static SetPassword is the
 * entry point. If a password already exists, the user must first pass EnterPassword.AskForPassword
 * before this dialog opens. On OK, the password, whether its owner also has to enter it, and the
 * current Windows account name are written to Settings, and the window closes with true. Cancel
 * writes nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;

namespace WashAndGo.Dialog
{
    /// <summary>
    /// Interaktionslogik für CreatePassword.xaml
    /// </summary>
    public partial class CreatePassword : Window
    {

        public CreatePassword()
        {
            InitializeComponent();
            Settings.LanguageChanged += delegate(object e, EventArgs o) { setLang(); };
            setLang();
        }

        private void setLang()
        {
            try
            {
                m_passwordText.Text = Settings.Language.GetEntry("dlg.createpw.1");
                m_passwordText2.Text = Settings.Language.GetEntry("dlg.createpw.2");
                m_cancelText.Text = Settings.Language.GetEntry("dlg.createpw.cancel");
                m_okayText.Text = Settings.Language.GetEntry("dlg.createpw.okay");
                m_otherUsersText.Text = Settings.Language.GetEntry("dlg.createpw.other.user");
            }
            catch
            {
            }
        }
        private void m_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void m_okay_Click(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace-only entry is rejected, and because DialogResult is not set,
            // the dialog stays open for another try.
            if (string.IsNullOrWhiteSpace(m_password.Password))
            {
                MessageBox.Show(Settings.Language.GetEntry("msg.enter.password"),
                    Settings.Language.GetEntry("msgtitle.password.is.empty"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // This is an exact, case-sensitive comparison, and a mismatch also keeps the dialog
            // open.
            if (m_password.Password != m_password2.Password)
            {
                MessageBox.Show(Settings.Language.GetEntry("msg.password.not.equal"),
                    Settings.Language.GetEntry("msgtitle.password.repetition"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            Settings.Password = m_password.Password;
            // The box means "only other users need the password," so checking it stores false, and
            // the account owner is then not asked. Value throws if IsChecked is null.
            Settings.PasswordOwnerNeedPassword = !m_onlyOtherUsersNeedThePassword.IsChecked.Value;
            Settings.PasswordOwner = WindowsIdentity.GetCurrent().Name;
            this.DialogResult = true;
        }

        public static bool SetPassword()
        {
            bool ok = false;
            // Short-circuit: with no password set, no prompt appears. Otherwise a wrong or
            // cancelled prompt skips the dialog, and the method returns false.
            if (!Settings.HasPassword || EnterPassword.AskForPassword())
            {
                CreatePassword dlg = new CreatePassword();
                bool? result = dlg.ShowDialog();

                // A null result counts as false. Otherwise the dialog's own DialogResult is
                // returned, which is true only after a successful OK.
                ok = result.HasValue ? dlg.DialogResult.Value : false;
            }
            return ok;
        }
    }
}
