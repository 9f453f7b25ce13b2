/*
 * Code-behind of a control that shows a title and a text, each property passing straight through
 * to a named text element with no storage of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Controls
{
    /// <summary>
    /// Interaction logic for DeleteMethodesItem.xaml
    /// </summary>
    public partial class DeleteMethodesItem : UserControl
    {
        public string Title
        {
            get
            {
                return m_title.Text;
            }
            set
            {
                m_title.Text = value;
            }
        }

        public string Text
        {
            get
            {
                return m_text.Text;
            }
            set
            {
                m_text.Text = value;
            }
        }
        /// <summary>
        /// The properties work only after InitializeComponent has created the elements.
        /// </summary>
        public DeleteMethodesItem()
        {
            InitializeComponent();
        }
    }
}
