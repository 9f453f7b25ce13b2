/*
 * Lists the backup protocols found in Settings.BackupFolder as Backup controls, in reverse of the
 * order CleanProtocol.FormPath returns them. The list is rebuilt when the control loads, whenever
 * CleanProtocol.CleanProtocolSaved fires, and after either delete button removes files. Texts come
 * from Settings.Language and refresh on LanguageChanged.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading;
using WashAndGo.Api;

namespace WashAndGo.Forms
{
    /// <summary>
    /// Interaction logic for Backupcenter.xaml
    /// </summary>
    public partial class Backupcenter : UserControl
    {
        #region Constructors

        public Backupcenter()
        {
            InitializeComponent();

            // The handler marshals to the UI thread through Dispatcher.Invoke, so the event may be
            // raised from a worker thread.
            CleanProtocol.CleanProtocolSaved += new EventHandler(CleanProtocol_CleanProtocolSaved);
            Settings.LanguageChanged += new EventHandler((e, o) => { setLang(); });
            setLang();
        }
  
        private void setLang()
        {
            try
            {
                m_title.Text = Settings.Language.GetEntry("dlg.forms.backupcenter.title");
                m_info.Text = Settings.Language.GetEntry("dlg.forms.backupcenter.info");
                m_deleteBackupsProtocolText.Text = Settings.Language.GetEntry("dlg.forms.backupcenter.delete.backups.protocol.text");
                m_deleteBackupsText.Text = Settings.Language.GetEntry("dlg.forms.backupcenter.delete.backups.text");
            }
            catch { }
        }

        #endregion
                     
        #region Events

        private void CleanProtocol_CleanProtocolSaved(object sender, EventArgs e)
        {
            // Invoke is synchronous, so the raising thread waits until the list has been rebuilt.
            this.Dispatcher.Invoke(new ThreadStart(() => { load(); }));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            load();
        }

        private void load()
        {
            String path = Settings.BackupFolder;
            // Clearing first keeps repeated loads from duplicating entries.
            this.m_stackPanel.Children.Clear();
            List<CleanProtocol> items = CleanProtocol.FormPath(new Uri(path));
            foreach (CleanProtocol curitem in items)
            {
                // Inserting at index 0 reverses the order: items A, B, C are shown as C, B, A.
                this.m_stackPanel.Children.Insert(0, new Controls.Backup(curitem));
            }
        }

        private void m_deleteBackups_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(Settings.Language.GetEntry("msg.delete.backups"), Settings.Language.GetEntry("msgtitle.delete.backups"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Only a confirmed answer proceeds; the cursor shows a wait state while files are
            // deleted.
            if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
            {
                this.Cursor = Cursors.Wait;

                // Only *.bk files are deleted and other files stay. Per-file failures are ignored
                // so one locked file does not stop the rest.
                String[] allFiles = Directory.GetFiles(Settings.BackupFolder, "*.bk");
                foreach (String file in allFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }

                m_stackPanel.Children.Clear();
                load();

                this.Cursor = Cursors.Arrow;
            }
        }

        private void m_deleteAll_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(Settings.Language.GetEntry("msg.delete.backups.protocols"), Settings.Language.GetEntry("msgtitle.delete.backups"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
            {
                this.Cursor = Cursors.Wait;

                // Every file at the top level of the folder is deleted, whatever its extension;
                // subfolders are not touched.
                String[] allFiles = Directory.GetFiles(Settings.BackupFolder);
                foreach (String file in allFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }

                m_stackPanel.Children.Clear();
                load();

                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion
    }
}
