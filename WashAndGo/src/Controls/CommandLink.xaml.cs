/*
 * Code-behind of a link control whose Title and Info properties read and write two named text
 * elements directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace WashAndGo.Controls
{
    /// <summary>
    /// Interaction logic for CommandLink.xaml
    /// </summary>
    public partial class CommandLink : UserControl
    {

        public CommandLink()
        {
            InitializeComponent();
        }

        public event EventHandler Click;

        /// <summary>
        /// Keeps no value of its own; the text element holds it.
        /// </summary>
        public string Info
        {
            get
            {
                return m_info.Text;
            }
            set
            {
                m_info.Text = value;
            }
        }
        public string Title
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
    }
}
