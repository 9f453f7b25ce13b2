/*
 * Hosts the cleaner's main form inside this control, giving it the form switcher first and then
 * showing it through that switcher.
 */
using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Forms
{
    /// <summary>
    /// Interaction logic for Cleaning.xaml
    /// </summary>
    public partial class Cleaning : UserControl
    {
        private Cleaner.Main m_main;

        public Cleaning()
        {
            InitializeComponent();

            m_main = new Cleaner.Main();

            m_main.FormSwitcher = m_formSwitcher;

            m_formSwitcher.ShowForm(m_main);
        }
    }
}
