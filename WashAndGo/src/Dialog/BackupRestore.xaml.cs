/*
 * Restores one clean protocol's backup. The constructor builds a Restore from the protocol,
 * proposes a timestamped desktop folder as the alternative target and subscribes to the restore's
 * events. The restore button collects an optional password and the target, asks for confirmation
 * when needed, then starts the restore and disables itself. The event handlers marshal onto the
 * dialog's dispatcher to show progress, report the outcome and re-enable the button.
 */
using System;
using System.Threading;
using System.Windows;
using WashAndGo.Api;

namespace WashAndGo.Dialog
{
    public partial class BackupRestore : Window
    {
        private Restore m_restore;
        private CleanProtocol m_protocol;

        public BackupRestore(CleanProtocol protocol)
        {
            InitializeComponent();
            m_protocol = protocol;
            m_backup.IsDetails = true;
            m_backup.Protocol = protocol;

            string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (!path.EndsWith("/"))
            {
                path += "\\";
            }
            // The folder name carries the protocol time to seven fractional digits, with
            // underscores where a time would use colons, which a Windows file name cannot contain.
            path += string.Format("WashAndGo_{0:yyyy-MM-dd HH_mm_ss.fffffff}", protocol.Time);
            m_newPath.Text = path;

            // One Restore object serves every attempt in this dialog, so its password and target
            // are set again on each click.
            m_restore = protocol.Restore();
            m_restore.Started += m_restore_Started;
            m_restore.Finished += m_restore_Finished;
            m_restore.StatusChanged += m_restore_StatusChanged;
            m_restore.BadPassword += m_restore_BadPassword;
            m_restore.ExceptionHandler += m_restore_ExceptionHandler;

            // Removed on close, so the static event does not keep a closed dialog alive.
            EventHandler langHandler = (s, e) => setLang();
            Settings.LanguageChanged += langHandler;
            Closed += (s, e) => Settings.LanguageChanged -= langHandler;
            setLang();
        }

        private void setLang()
        {
            // Any exception from the lookups stops the update and is swallowed, leaving the
            // remaining texts as they were.
            try
            {
                m_unzipToOriginalPath.Text = Settings.Language.GetEntry("dlg.restore.unzip.to.ori.path");
                m_changeText.Text = Settings.Language.GetEntry("dlg.restore.change");
                m_restoreText.Text = Settings.Language.GetEntry("dlg.restore.restore");
                m_cancelText.Text = Settings.Language.GetEntry("dlg.restore.cancel");
            }
            catch
            {
            }
        }

        private void m_restore_BadPassword(object sender, EventArgs e)
        {
            // Hides progress and re-enables the button so the user can try again with another
            // password.
            Dispatcher.Invoke(new ThreadStart(() =>
            {
                MessageBox.Show(Settings.Language.GetEntry("msg.bad.password"));
                m_progressGrid.Visibility = Visibility.Collapsed;
                m_restoreButton.IsEnabled = true;
            }));
        }

        private void m_restore_ExceptionHandler(object sender, Exception e)
        {
            Dispatcher.Invoke(new ThreadStart(() =>
            {
                MessageBox.Show(e.Message);
                m_progressGrid.Visibility = Visibility.Collapsed;
                m_restoreButton.IsEnabled = true;
            }));
        }

        private void m_restore_StatusChanged(object sender, EventArgs e)
        {
            refreshProgressBar();
        }

        private void m_restore_Finished(object sender, EventArgs e)
        {
            // A bad password or exception was already reported by its own handler, which also
            // reset the controls, so no second message is shown.
            if (m_restore.IsBadPasswordOrException)
            {
                return;
            }
            Dispatcher.Invoke(new ThreadStart(() =>
            {
                m_progressGrid.Visibility = Visibility.Collapsed;
                m_restoreButton.IsEnabled = true;
                refreshProgressBar();
                if (m_restore.Canceled)
                {
                    MessageBox.Show(Settings.Language.GetEntry("msg.restore.cancled"));
                }
                else
                {
                    MessageBox.Show(Settings.Language.GetEntry("msg.restore.done"));
                }
                // A canceled restore leaves the dialog open for another attempt; only a completed
                // one closes it.
                if (!m_restore.Canceled)
                {
                    Close();
                }
            }));
        }

        private void m_restore_Started(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new ThreadStart(() =>
            {
                m_progressGrid.Visibility = Visibility.Visible;
                refreshProgressBar();
            }));
        }

        private void refreshProgressBar()
        {
            // Called from event handlers and from inside other Dispatcher.Invoke blocks; Invoke
            // from the dispatcher's own thread runs the delegate immediately.
            Dispatcher.Invoke(new ThreadStart(() =>
            {
                m_progressBar.Maximum = m_restore.FileCount;
                m_progressBar.Value = m_restore.FileOffset;
                // The info line names the registry phase until RegistryDone is set, then the file
                // phase, while the bar shows FileOffset out of FileCount.
                if (m_restore.RegistryDone)
                {
                    m_info.Text = Settings.Language.GetEntry("dlg.restore.restore.files");
                }
                else
                {
                    m_info.Text = Settings.Language.GetEntry("dlg.restore.restore.registry");
                }
            }));
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_newPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void m_restoreButton_Click(object sender, RoutedEventArgs e)
        {
            // When the protocol has a user-defined password it must be entered first; leaving the
            // password dialog without OK returns before anything else changes.
            if (m_protocol.HasUserDefinedPassword)
            {
                EnterBackupPassword passwordDialog = new EnterBackupPassword();
                if (passwordDialog.ShowDialog() == true)
                {
                    m_restore.UserDefinedPassword = passwordDialog.Password;
                }
                else
                {
                    return;
                }
            }
            else
            {
                m_restore.UserDefinedPassword = null;
            }

            m_progressBar.Value = 0;
            if (m_restoreToOriginalPath.IsChecked == true)
            {
                // A null RestorePath means the original locations; otherwise the folder text
                // becomes a Uri.
                m_restore.RestorePath = null;
            }
            else
            {
                m_restore.RestorePath = new Uri(m_newPath.Text);
            }

            // Only a restore to the original path asks for confirmation; any answer other than Yes
            // returns before Start, leaving the button enabled.
            if (m_restoreToOriginalPath.IsChecked == true
                && MessageBox.Show(Settings.Language.GetEntry("msg.restore.backup"), Settings.Language.GetEntry("msgtitle.restore.backup"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            m_restore.Start();
            // Stays disabled until the Finished, BadPassword or exception handler enables it
            // again.
            m_restoreButton.IsEnabled = false;
        }

        private void m_cancelButton_Click(object sender, RoutedEventArgs e)
        {
            m_restore.Cancel();
        }
    }
}
