/*
 * Lists the software found under a result-tree node as checkable items. The user can check or
 * uncheck them all, highlight those whose name contains a search text, toggle the registry-scan
 * setting, and finish through the Done or Canceled events. With a node passed in, a thread-pool
 * callback assigns Node after half a second, and the setter fills the tree from that background
 * thread, sending each control change to the UI thread with Dispatcher.Invoke. When
 * ShowNotFoundItems is set, a second group lists software from the full search catalogue that is
 * absent from the node. Captions come from Settings.Language and follow LanguageChanged while
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace WashAndGo.Forms.Cleaner
{
    /// <summary>
    /// Interaction logic for CheckSearchResult.xaml
    /// </summary>
    public partial class CheckSearchResult : UserControl
    {
        /// <summary>
        /// showNotFoundItems is stored before the node is assigned, because the Node setter reads
        /// it while filling the tree.
        /// </summary>
        public CheckSearchResult(Api.Results.ResultTree.IResultTreeNode node, bool showNotFoundItems = true)
        {
            this.ShowNotFoundItems = showNotFoundItems;

            InitializeComponent();

            // The node is assigned off the UI thread after a 500 ms pause, so the Node setter runs
            // on a thread-pool thread and the constructor returns without waiting for the tree to
            // fill.
            System.Threading.ThreadPool.QueueUserWorkItem((e) =>
                {
                    System.Threading.Thread.Sleep(500);
                    Node = node;
                });

            m_scanRegistry.IsChecked = Settings.ScanRegistry;

            EventHandler langHandler = (e, o) =>
            {
                setLang();
            };
            Settings.LanguageChanged += langHandler;
            // Released while unloaded, so a page left behind or a closed dialog is not kept alive
            // by the static event; a page shown again takes it back.
            Unloaded += (e, o) => Settings.LanguageChanged -= langHandler;
            // Removing before adding keeps a single subscription: the first Loaded follows the
            // constructor's own subscription, and later ones follow an Unloaded that removed it.
            Loaded += (e, o) => { Settings.LanguageChanged -= langHandler; Settings.LanguageChanged += langHandler; };

            setLang();
        }

        private void setLang()
        {
            // Any failure in these lookups is swallowed, so captions that could not be set keep
            // the text they already had.
            try
            {
                this.Title = Settings.Language.GetEntry("dlg.forms.cleaner.csr.title");
                m_info.Text = Settings.Language.GetEntry("dlg.forms.cleaner.csr.info");
                m_selectAllText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.csr.select.all");
                m_okayText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.csr.okay");
                m_scanRegistryText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.csr.scan.registry");
                m_searchButtonText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.csr.search");
            }
            catch
            { }
        }

        /// <summary>
        /// Shows no not-found group and leaves the tree empty until Node is assigned, in which case
        /// the setter runs on whichever thread assigns it.
        /// </summary>
        public CheckSearchResult()
        {
            this.ShowNotFoundItems = false;

            InitializeComponent();

            m_scanRegistry.IsChecked = Settings.ScanRegistry;

            EventHandler langHandler = (e, o) =>
            {
                setLang();
            };
            Settings.LanguageChanged += langHandler;
            // Released while unloaded, so a page left behind or a closed dialog is not kept alive
            // by the static event; a page shown again takes it back.
            Unloaded += (e, o) => Settings.LanguageChanged -= langHandler;
            Loaded += (e, o) => { Settings.LanguageChanged -= langHandler; Settings.LanguageChanged += langHandler; };

            setLang();
        }

        /// <summary>
        /// Both events are raised with null event args, by the Okay and Cancel click handlers
        /// respectively.
        /// </summary>
        public event EventHandler Done;
        public event EventHandler Canceled;

        public string Title
        {
            get { return m_title.Text; }
            set { m_title.Text = value; }
        }

        public bool ShowNotFoundItems
        {
            get;
            set;
        }

        private Api.Results.ResultTree.IResultTreeNode m_node;
        public Api.Results.ResultTree.IResultTreeNode Node
        {
            get { return m_node; }
            // Can be assigned from any thread, because every touch of the UI goes through
            // Dispatcher.Invoke, which blocks until the UI thread has run it. Items are appended
            // without clearing the tree, so a second assignment adds to what is already shown.
            set
            {
                m_node = value;

                // Busy cursor and a disabled select-all for the whole fill, both restored at the
                // end of the setter.
                this.Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    this.Cursor = Cursors.Wait;

                    m_selectAll.IsEnabled = false;
                }));

                foreach (var softwareNode in m_node.ChildNodes)
                {
                    // One Invoke per child, so each SearchResultItem is created and added on the
                    // UI thread, since WPF controls belong to the thread that creates them.
                    this.Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                    {
                        SearchResultItem newItem = new SearchResultItem(softwareNode);

                        m_treeView.Items.Add(newItem);
                    }));
                }

                if (ShowNotFoundItems)
                {
                    // Assigned inside an Invoke and read by later ones; because Invoke waits, the
                    // group exists before the loop below adds to it.
                    System.Windows.Controls.TreeViewItem allNodes = null;

                    this.Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                    {
                        allNodes = new TreeViewItem()
                        {
                            Header = Settings.Language.GetEntry("dlg.forms.cleaner.csr.all.nodes")
                        };

                        m_treeView.Items.Add(allNodes);
                    }));

                    // The full catalogue is the SEARCH child of the tree returned by
                    // GetAllSoftwares.
                    var allSoft = Api.Search.GetAllSoftwares("WashAndGo", Log.ErrorHandler).GetChildNodeWithName("SEARCH");

                    foreach (var software in allSoft.ChildNodes)
                    {
                        // Only Software-type nodes that are not among the node's own children are
                        // listed, each as a SearchNotFoundResultItem under the group item.
                        if (software.TreeNodeType == Api.Results.ResultTree.ResultTreeNodeType.Software && !m_node.ChildNodes.Contains(software))
                        {
                            this.Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                            {
                                allNodes.Items.Add(new SearchNotFoundResultItem(software));
                            }));
                        }
                    }
                }

                this.Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    this.Cursor = Cursors.Arrow;

                    m_selectAll.IsEnabled = true;
                }));
            }
        }

        private void m_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (Canceled != null)
                Canceled(this, null);
        }

        private void m_okay_Click(object sender, RoutedEventArgs e)
        {
            if (Done != null)
                Done(this, null);
        }

        /// <summary>
        /// Only top-level SearchResultItems are checked; the not-found group item fails the type
        /// test, so it and its children are left alone.
        /// </summary>
        private void m_selectAll_Checked(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            SearchResultItem item;

            foreach (TreeViewItem o in m_treeView.Items)
            {
                if (o is SearchResultItem)
                {
                    item = o as SearchResultItem;

                    item.IsChecked = true;
                }
            }

            this.Cursor = Cursors.Arrow;
        }

        private void m_selectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            SearchResultItem item;

            foreach (TreeViewItem o in m_treeView.Items)
            {
                if (o is SearchResultItem)
                {
                    item = o as SearchResultItem;

                    item.IsChecked = false;
                }
            }

            this.Cursor = Cursors.Arrow;
        }

        private void m_scanRegistry_Checked(object sender, RoutedEventArgs e)
        {
            Settings.ScanRegistry = true;
        }

        private void m_scanRegistry_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.ScanRegistry = false;
        }

        private List<SearchResultItem> m_searchresult = new List<SearchResultItem>();

        /// <summary>
        /// Clears the marks from the previous search, then marks every top-level item whose AppName
        /// contains the text regardless of case: both sides are upper-cased, so typing "pad"
        /// matches an app named "Notepad".
        /// </summary>
        private void m_search_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            // m_searchresult holds the items marked by the last search, so only those need
            // resetting here.
            foreach (var item in m_searchresult)
            {
                item.IsSearchResult = false;
            }

            m_searchresult.Clear();
            
            // Blank or whitespace text only ever sets marks to false, so after the reset above no
            // item stays marked.
            if(string.IsNullOrWhiteSpace(m_searchTextBox.Text))
            {
                SearchResultItem item;

                foreach (var o in m_treeView.Items)
                {
                    if(o is SearchResultItem)
                    {
                        item = o as SearchResultItem;

                        if (item.AppName.ToUpper().Contains(m_searchTextBox.Text.ToUpper()))
                            item.IsSearchResult = false;
                    }
                }
            }
            else
            {
                SearchResultItem item;

                foreach (var o in m_treeView.Items)
                {
                    if (o is SearchResultItem)
                    {
                        item = o as SearchResultItem;

                        if (item.AppName.ToUpper().Contains(m_searchTextBox.Text.ToUpper()))
                        {
                            item.IsSearchResult = true;

                            m_searchresult.Add(item);
                        }
                    }
                }
            }

            this.Cursor = Cursors.Arrow;
        }
    }
}
