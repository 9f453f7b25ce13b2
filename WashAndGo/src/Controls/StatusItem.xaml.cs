/*
 * Code-behind of a control showing a red text and a normal text, each property passing through to
 * its named element.
 */
using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Controls
{
    /// <summary>
    /// Interaction logic for StatusItem.xaml
    /// </summary>
    public partial class StatusItem : UserControl
    {
        public string RedText
        {
            get
            {
                return m_redText.Text;
            }
            set
            {
                m_redText.Text = value;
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
        /// Chains to the parameterless constructor so that InitializeComponent runs before the
        /// texts are set.
        /// </summary>
        public StatusItem(string redText, string text) : this()
        {
            RedText = redText;
            Text = text;
        }

        public StatusItem()
        {
            InitializeComponent();
        }
    }

}
