/*
 * Tree row for one result node, with a check box bound to the node's IgnoredByCleaner flag.
 * Checking or unchecking the box updates the node, then copies the new state into each child row.
 * Each child's own handlers then pass it further down, so one click spreads through the subtree.
 * Application rows also show a size with the child count, and a registry count.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using WashAndGo.Api.Results.ResultTree;

namespace WashAndGo.Forms.Cleaner
{
    public partial class SearchResultItem : TreeViewItem
    {
        IResultTreeNode m_node;

        public string AppName { get; set; }

        public bool IsChecked
        {
            get { return m_checkBox.IsChecked.Value; }
            set { m_checkBox.IsChecked = value; }
        }

        public bool IsSearchResult
        {
            // The title's bold weight is itself the stored flag; there is no separate field.
            get { return m_title.FontWeight == FontWeights.Bold; }
            set
            {
                if (value)
                    m_title.FontWeight = FontWeights.Bold;
                else
                    m_title.FontWeight = FontWeights.Regular;
            }
        }

        public SearchResultItem(IResultTreeNode node) : base()
        {
            m_node = node;
            InitializeComponent();

            m_title.Text = node.GetDisplayName(Settings.IsGermanLanguage);
            AppName = node.GetDisplayName(Settings.IsGermanLanguage);
            m_checkBox.IsChecked = !m_node.IgnoredByCleaner;
            if (m_node.Image != null)
            {
                m_image.Source = new BitmapImage(m_node.Image);
                m_image.Visibility = Visibility.Visible;
            }

            if (node.TreeNodeType == ResultTreeNodeType.Application)
            {
                // CleanDataSize is divided by 1024 until it is below 1024 or two divisions are
                // done, choosing one of three text entries. For 1536, the second entry gets
                // "1.50"; for 3145728, the third gets "3.00". The ".00" format drops a leading
                // zero, so 0.5 becomes ".50".
                float size = node.CleanDataSize;
                if (size > 0)
                {
                    if (size < 1024)
                        m_size.Text = String.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.sri.1"), node.ChildNodes.Count(), size.ToString(".00"));
                    else
                    {
                        size /= 1024;
                        if (size < 1024)
                            m_size.Text = String.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.sri.2"), node.ChildNodes.Count(), size.ToString(".00"));
                        else
                        {
                            size /= 1024;
                            m_size.Text = String.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.sri.3"), node.ChildNodes.Count(), size.ToString(".00"));
                        }
                    }
                }

                int reg = m_node.GetAllSubnodesOfType(ResultTreeNodeType.Registry).Count() + m_node.GetAllSubnodesOfType(ResultTreeNodeType.RegistryKeyData).Count();
                if (reg > 0)
                {
                    // Appended, so when size is 0 only the registry text is shown.
                    m_size.Text += String.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.sri.reg"), reg);
                }
            }
        }

        private void m_checkBox_Checked(object sender, RoutedEventArgs e)
        {
            m_node.IgnoredByCleaner = false;
            updateNodes();
        }

        private void m_checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            m_node.IgnoredByCleaner = true;
            updateNodes();
        }

        private void updateNodes()
        {
            this.Cursor = Cursors.Wait;
            // Every child must be a SearchResultItem; the cast in the loop throws for any other
            // child type.
            foreach (SearchResultItem i in this.Items)
            {
                i.m_checkBox.IsChecked = m_checkBox.IsChecked;
            }
            this.Cursor = Cursors.Arrow;
        }
    }
}
