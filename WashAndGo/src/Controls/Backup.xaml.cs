/*
 * Shows one clean protocol as a row: its time, freed megabytes and trace count, icons for whether
 * a backup exists, and clickable texts to restore or delete the backup or open the zipped
 * protocol. Setting Protocol runs init, which picks the visible parts and then lets setLang fill
 * the texts. Deleting a backup runs init again. Only the parameterless constructor follows
 * language changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WashAndGo.Api;
using WashAndGo.Dialog;

namespace WashAndGo.Controls
{
    /// <summary>
    /// Interaction logic for Backup.xaml
    /// </summary>
    public partial class Backup : UserControl
    {
        /// <summary>
        /// Written only through Protocol, so init runs on every change.
        /// </summary>
        CleanProtocol m_protocol;
        public CleanProtocol Protocol
        {
            get { return m_protocol; }
            set
            {
                m_protocol = value;
                init();
            }
        }

        /// <summary>
        /// Read only in init, so it must be set before Protocol to hide the backup actions;
        /// changing it later has no effect until init runs again.
        /// </summary>
        public bool IsDetails { get; set; }

        /// <summary>
        /// InitializeComponent must run before Protocol is set, because init writes to the named
        /// elements. This constructor does not subscribe to LanguageChanged.
        /// </summary>
        public Backup(CleanProtocol protocol)
        {
            IsDetails = false;
            InitializeComponent();
            Protocol = protocol;
        }
         
        public Backup()
        {
            IsDetails = false;
            InitializeComponent();

            // Removing the handler before adding it in Loaded keeps a control that is loaded twice
            // from holding two subscriptions.
            EventHandler langHandler = (e, o) => { setLang(); };
            // Held only while loaded, so a closed or discarded control is not kept alive by the
            // static event; loaded again, it takes the event back and catches up on the language.
            Loaded += (e, o) => { Settings.LanguageChanged -= langHandler; Settings.LanguageChanged += langHandler; setLang(); };
            Unloaded += (e, o) => Settings.LanguageChanged -= langHandler;

            // Fills the static labels now, before the first Loaded.
            setLang();
        }

        private void setLang()
        {
            try
            {
                // Protocol values are formatted into the texts only when a protocol is set. The
                // static labels are set either way, and a failing lookup or format is swallowed.
                if (Protocol != null)
                {
                    m_title.Text = string.Format(Settings.Language.GetEntry("cls.backup.title"), Protocol.Time);
                    m_memoryText.Text = string.Format(Settings.Language.GetEntry("cls.backup.memory"), Protocol.FileGarbageMegaBytes);
                    m_registryKeysText.Text = string.Format(Settings.Language.GetEntry("cls.backup.registry"), Protocol.TracesCount);
                }

                m_hasBackupText.Text = Settings.Language.GetEntry("cls.backup.has.backup");
                m_restoreBackup.Text = Settings.Language.GetEntry("cls.backup.restore");
                m_deleteBackup.Text = Settings.Language.GetEntry("cls.backup.delete");
                m_protocolBackup.Text = Settings.Language.GetEntry("cls.backup.protocol");
            }
            catch
            {
            }

        }

        private void init()
        {
            if (Protocol != null)
            {
                // The protocol link is shown only when a PDF file name exists.
                if (string.IsNullOrEmpty(Protocol.PdfFile))
                {
                    m_protocolBackup.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    m_protocolBackup.Visibility = System.Windows.Visibility.Visible;
                }

                // With a backup, the backup icon, text and actions are shown; without one, only
                // the protocol icon shows.
                if (Protocol.HasBackup)
                {
                    m_backupIcon.Visibility = System.Windows.Visibility.Visible;
                    m_hasBackupText.Visibility = System.Windows.Visibility.Visible;

                    m_deleteBackup.Visibility = System.Windows.Visibility.Visible;
                    m_restoreBackup.Visibility = System.Windows.Visibility.Visible;

                    m_protocolIcon.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    m_backupIcon.Visibility = System.Windows.Visibility.Collapsed;
                    m_hasBackupText.Visibility = System.Windows.Visibility.Collapsed;

                    m_deleteBackup.Visibility = System.Windows.Visibility.Collapsed;
                    m_restoreBackup.Visibility = System.Windows.Visibility.Collapsed;

                    m_protocolIcon.Visibility = System.Windows.Visibility.Visible;
                }

                // Details mode hides the actions and the backup text after the choice above, but
                // keeps the icons.
                if (IsDetails)
                {
                    m_deleteBackup.Visibility = System.Windows.Visibility.Collapsed;
                    m_restoreBackup.Visibility = System.Windows.Visibility.Collapsed;
                    m_hasBackupText.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            setLang();
        }

        private void m_deleteBackup_Click(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show(Settings.Language.GetEntry("msg.delete.backup"), Settings.Language.GetEntry("msgtitle.delete.backup"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // init redraws the row from the protocol's state after the deletion.
                Protocol.DeleteBackup();
                init();
            }
        }

        private void m_restoreBackup_Click(object sender, MouseButtonEventArgs e)
        {
            // Modal: the row waits until the restore dialog closes.
            var brd = new BackupRestore(Protocol);
            brd.ShowDialog();
        }

        private void m_protocolBackup_Click(object sender, MouseButtonEventArgs e)
        {
            Protocol.OpenZippedProtocol();
        }
    }

}
