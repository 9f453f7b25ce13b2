/*
 * Tree row that shows a result node's name, in German when Settings says so, and the node's image
 * only when it has one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using WashAndGo.Api.Results.ResultTree;

namespace WashAndGo.Forms.Cleaner
{
    public partial class SearchNotFoundResultItem : TreeViewItem
    {
        public SearchNotFoundResultItem(IResultTreeNode node)
            : base()
        {
            InitializeComponent();

            bool de = Settings.IsGermanLanguage;

            m_title.Text = node.GetDisplayName(de);
            if (node.Image != null)
            {
                m_image.Source = new BitmapImage(node.Image);
                m_image.Visibility = Visibility.Visible;
            }
        }
    }
}
