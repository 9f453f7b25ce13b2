/*
 * Shows a list of strings in a window, one row per string, in the list's order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Dialog
{
    public partial class StringList : Window
    {
        public StringList(List<string> list)
        {
            InitializeComponent();

            foreach (string s in list)
            {
                m_list.Items.Add(s);
            }
        }
    }
}
