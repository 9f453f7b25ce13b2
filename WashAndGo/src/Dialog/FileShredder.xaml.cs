/*
 * Lets the user collect files and folders in a list, pick a wipe method and shred them on a
 * thread-pool thread while a progress bar follows the shredder. The constructor fills the method
 * combo box and hooks the static shredder progress and language events. The shred button copies
 * the list on the UI thread, expands folders into their files, and hands the flat path list and
 * the chosen method to the static Shredder class. It then runs Delete and reports how many files
 * were left. The worker touches controls only inside Dispatcher calls, and the list is emptied
 * after every run, whether it succeeded or failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using static WashAndGo.Log;
using WashAndGo.Controls;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using Shredder;

namespace WashAndGo.Dialog
{
    /// <summary>
    /// Interaktionslogik für FileShredder.xaml
    /// </summary>
    public partial class FileShredder : Window
    {
        public FileShredder()
        {
            InitializeComponent();
            
            // The order of these items matters: the shred handler turns the selected index into a
            // delete method by adding one, so index 0 becomes method value 1 and the eighth item,
            // index 7, becomes value 8.
            m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = Settings.Language.GetEntry("deleteMethode.fast.title"), Text = Settings.Language.GetEntry("deleteMethode.fast.text") });
            m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = Settings.Language.GetEntry("deleteMethode.gost.title"), Text = Settings.Language.GetEntry("deleteMethode.gost.text") });
            m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = Settings.Language.GetEntry("deleteMethode.dode.title"), Text = Settings.Language.GetEntry("deleteMethode.dode.text") });
            m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = Settings.Language.GetEntry("deleteMethode.bruce.schneider.title"), Text = Settings.Language.GetEntry("deleteMethode.bruce.schneider.text") });
            m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = Settings.Language.GetEntry("deleteMethode.vsitr.title"), Text = Settings.Language.GetEntry("deleteMethode.vsitr.text") });
            m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = Settings.Language.GetEntry("deleteMethode.dodece.title"), Text = Settings.Language.GetEntry("deleteMethode.dodece.text") });
            m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = Settings.Language.GetEntry("deleteMethode.peter.gutmann.title"), Text = Settings.Language.GetEntry("deleteMethode.peter.gutmann.text") });
            m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = Settings.Language.GetEntry("deleteMethode.normal.title"), Text = Settings.Language.GetEntry("deleteMethode.normal.text") });
            
            // Preselects the eighth and last item, the one titled by deleteMethode.normal.
            m_deleteMethodeComboBox.SelectedIndex = 7;
            
            Shredder.Shredder.ProgressChanged += new Shredder.Shredder.ShredderProgressDelegate(m_shredder_ProgressChanged);
            
            // Kept in a variable so that the very same delegate instance can be unsubscribed again
            // when the window closes.
            EventHandler langHandler = delegate(object e, EventArgs o) { setLang(); };
            Settings.LanguageChanged += langHandler;
            // The static events would keep a closed window alive; it is let go when it closes.
            Closed += delegate { Shredder.Shredder.ProgressChanged -= m_shredder_ProgressChanged; Settings.LanguageChanged -= langHandler; };

            // Called once here so the labels are filled before any LanguageChanged event arrives.
            setLang();
        }
        
        
        /// <summary>
        /// Setzte die Sprach-Werte ein
        /// </summary>
        void setLang()
        {
            // A failing GetEntry stops the assignments at that point; the labels after it keep
            // their previous text and no error is shown.
            try
            {
                m_title.Text = Settings.Language.GetEntry("dlg.filesshredder.title");
                m_infoText.Text = Settings.Language.GetEntry("dlg.filesshredder.info");
                m_addfolderText.Text = Settings.Language.GetEntry("dlg.filesshredder.add.folder");
                m_addFileText.Text = Settings.Language.GetEntry("dlg.filesshredder.add.file");
                m_removeItemText.Text = Settings.Language.GetEntry("dlg.filesshredder.add.element");
                m_clearListText.Text = Settings.Language.GetEntry("dlg.filesshredder.clear.list");
                m_shreddernNowText.Text = Settings.Language.GetEntry("dlg.filesshredder.shreddern.now");
                m_filesRemoveText.Text = Settings.Language.GetEntry("dlg.filesshredder.files.remove");
            }
            catch { }
        }
       

        /// <summary>
        /// Tritt auf wenn der Shredder in seinem Fortschritt sich verändert
        /// </summary>
        void m_shredder_ProgressChanged()
        {
            // Not waited for: Cancel's Abort holds the UI thread until the shredder thread ends.
            Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                // Runs on the UI thread; the bar's Maximum is set to 100 in the shred handler
                // before Delete is called.
                m_progressBar.Value = Shredder.Shredder.ShredderProgress;
            }));
        }

        /// <summary>
        /// Fügt einen Ordner hinzu
        /// </summary>
        void m_addFolder_Click(object sender, RoutedEventArgs e)
        {
            // A folder is stored as a single entry and only expanded into files when shredding
            // starts, so its contents at that moment are what gets shredded.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // Entries whose Delete flag is false are skipped when shredding; both add
                        // handlers set it to true.
                        m_listBox.Items.Add(new ListItem()
                        {
                            Delete = true,
                            IsFile = false,
                            Path = dialog.SelectedPath
                        });
                    }
                    catch (Exception ex) { ErrorHandler.LogException(ex);}
                }
            }
        }

        /// <summary>
        /// Fügt eine Datei hinzu
        /// </summary>
        void m_addFile_Click(object sender, RoutedEventArgs e)
        {
            // Each selected file becomes its own list entry; a cancelled dialog adds nothing.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == true)
            {
                foreach (string s in dialog.FileNames)
                {
                    m_listBox.Items.Add(new ListItem()
                    {
                        Delete = true,
                        IsFile = true,
                        Path = s
                    });
                }
            }
        }

        /// <summary>
        /// Entfernt ein Elelement
        /// </summary>
        void m_removeItem_Click(object sender, RoutedEventArgs e)
        {
            // With no selection SelectedIndex is -1, so this handler depends on
            // m_listBox_SelectionChanged disabling the remove button in that state.
            m_listBox.Items.RemoveAt(m_listBox.SelectedIndex);
        }

        /// <summary>
        /// Entfernt alle Elemente
        /// </summary>
        void m_clearList_Click(object sender, RoutedEventArgs e)
        {
            m_listBox.Items.Clear();
        }

        /// <summary>
        /// The selection of the list box changed
        /// </summary>
        void m_listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_listBox.SelectedIndex == -1)
                m_removeItem.IsEnabled = false;
            else
                m_removeItem.IsEnabled = true;
        }

        /// <summary>
        /// Startete das schreddern
        /// </summary>
        void m_shredderButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is shredded unless the user answers Yes.
            if (MessageBox.Show(Settings.Language.GetEntry("msg.delete"),
            	                Settings.Language.GetEntry("msgtitle.delete"),
            	                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
           	
            // The whole run happens on a thread-pool thread so the window stays responsive;
            // Dispatcher.Invoke blocks until the UI delegate has run, so itemList is filled before
            // the loop below reads it.
            ThreadPool.QueueUserWorkItem(delegate
                                              {
                  List<ListItem> itemList =  null;

                                                  Dispatcher.Invoke(new ThreadStart(delegate
                                                                                        {
                                                                                            m_info.Visibility = Visibility.Visible;
                                                                                            // A copy, as the item collection may only be read on this thread.
                                                                                            itemList = m_listBox.Items.Cast<ListItem>().ToList();
                                                                                            m_progressBar.Value = 0;
                                                                                        }));
            // Any exception from getAllFiles, SetMethod or Delete lands in the catch below and is
            // shown as a plain message box.
            try
            {
                // Example: one file entry plus a folder holding two files and a subfolder with one
                // file gives four paths.
                List<string> files = new List<string>();
                // Alle Dateien werden zu der Liste der zu schreddernden Dateien hinzugefügt
                foreach (ListItem item in itemList)
                {
                    if (item.Delete)
                    {
                        if (item.IsFile)
                        {
                            // Ist ein Datei
                            files.Add(item.Path);
                        }
                        else
                        {
                            // Ist ein Ordner
                            files.AddRange(getAllFiles(item.Path));
                        }
                    }
                }
                // The static Shredder keeps this list, and it is compared with FilesDeleted after
                // Delete returns.
                Shredder.Shredder.Files = files;
                
                Dispatcher.Invoke(new ThreadStart(delegate
                {
                    // The combo box is read on the UI thread; the plus-one offset ties the item
                    // order in the constructor to the enum values.
                    Shredder.Shredder.DeleteMethods method = (Shredder.Shredder.DeleteMethods)(m_deleteMethodeComboBox.SelectedIndex + 1);
                     Shredder.Shredder.SetMethod(method, 0,1,1);
                     
                        m_progressBar.Maximum = 100;        
                }));
                
                Shredder.Shredder.Delete(true);
                
                // Example: 10 collected paths with 7 entries in FilesDeleted reports 3 files that
                // were not deleted.
                if (Shredder.Shredder.Files.Count > Shredder.Shredder.FilesDeleted.Count)
                {
                    Dispatcher.Invoke(new ThreadStart(delegate
                    {
                        MessageBox.Show(String.Format(Settings.Language.GetEntry("dlg.filesshredder.not.deleted.files"), Shredder.Shredder.Files.Count - Shredder.Shredder.FilesDeleted.Count));
                    }));
                }
            }
            catch (Exception ex)
            {
                // The message is shown on the UI thread; the cleanup after the try still runs
                // afterwards.
                Dispatcher.Invoke(new ThreadStart(delegate
                {
                    MessageBox.Show(ex.Message);
                }));
            }
            
                                                             // Runs after success and failure alike, so entries
                                                             // whose files were not shredded also leave the list.
                                                             Dispatcher.Invoke(new ThreadStart(delegate
                                                                                        {
                                                                                           m_listBox.Items.Clear();
                                                                                            m_info.Visibility = Visibility.Hidden;
                                                                                        }));
                                              });
            }
        }
        
        /// <summary>
        /// Gibt alle Dateien eines Pfaddes rekursiv zurück
        /// </summary>
        /// <param name="path">Der Pfad</param>
        /// <returns>Eine Array mit den gefunden Dateien</returns>
        private string[] getAllFiles(string path)
        {
            // The walk is depth-first: a folder's own files come before those of its subfolders.
            List<string> files = new List<string>();
            // Only UnauthorizedAccessException is swallowed, and each recursive call catches its
            // own, so an unreadable subfolder drops just its own files; other IO errors propagate
            // to the shred handler's catch.
            try
            {
                files.AddRange(Directory.GetFiles(path));
                string[] dirs = Directory.GetDirectories(path);
                foreach (string dir in dirs)
                {
                    files.AddRange(getAllFiles(dir));
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Verzeichnis kann nicht gelesen werden
            }
            return files.ToArray();
        }

        /// <summary>
        /// Klasse zur darstellung eines Eintrages in der Liste
        /// </summary>
        private class ListItem
        {
            /// <summary>
            /// Shared by all items; the pack URIs point to image resources in the WashAndGo
            /// assembly.
            /// </summary>
            private static readonly BitmapImage s_file = new BitmapImage(new Uri("pack://application:,,,/WashAndGo;component/Images/file_16.png"));
            private static readonly BitmapImage s_folder = new BitmapImage(new Uri("pack://application:,,,/WashAndGo;component/Images/folder_16.png"));

            private bool isFile;
            
            public bool Delete { get; set; }
            public string Path { get; set; }
            
            /// <summary>
            /// Icon has a private setter and is only assigned here, so it stays null until IsFile
            /// is set.
            /// </summary>
            public bool IsFile {
                get { return isFile; }
                set {
                    isFile = value;
                    if (value)
                        Icon = s_file;
                    else
                        Icon = s_folder;
                }
            }
            
            public BitmapImage Icon { get; private set; }
        }

        /// <summary>
        /// Abort is called on the static Shredder, so it acts on the run started by
        /// m_shredderButton_Click.
        /// </summary>
        void m_cancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Shredder.Shredder.Abort();
        }
    }
}
