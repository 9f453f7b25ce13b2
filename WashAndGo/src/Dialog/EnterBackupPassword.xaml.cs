/*
 * Collects a backup password without checking it. The caller shows it modally and reads Password
 * once ShowDialog returns true. OK and Cancel only set DialogResult to true or false, which closes
 * the window, and the labels follow Settings.Language.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Dialog
{
    /// <summary>
    /// Interaktionslogik für EnterBackupPassword.xaml
    /// </summary>
    public partial class EnterBackupPassword : Window
    {
        public String Password
        {
            // Reads straight from the password box, so the value is still there after a cancel,
            // and callers must check the dialog result first.
            get { return m_password.Password; }
        }
        public EnterBackupPassword()
        {
            InitializeComponent();
            Settings.LanguageChanged += delegate(object e, EventArgs o) { setLang(); };
            setLang();
        }

        private void setLang()
        {
            try
            {
                m_enterPasswordText.Text = Settings.Language.GetEntry("dlg.enterbackuppw.title");
                m_cancelText.Text = Settings.Language.GetEntry("dlg.enterbackuppw.cancel");
                m_okayText.Text = Settings.Language.GetEntry("dlg.enterbackuppw.okay");
            }
            catch
            {
            }
        }

        private void m_okay_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void m_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
