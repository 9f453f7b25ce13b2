// Stand-in for the outside library GuiUtils: SideMenu.Item, one WPF entry of a SideMenu.Menu.
// A mouse click selects it in its menu, which raises Click.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GuiUtils.SideMenu
{
    public class Item : Border
    {
        private readonly TextBlock m_text = new TextBlock();
        private bool m_selected;

        public event EventHandler Click;

        public Item()
        {
            m_text.Margin = new Thickness(10, 6, 10, 6);
            Child = m_text;
            Cursor = Cursors.Hand;
            Background = Brushes.Transparent;
        }

        public string Text
        {
            get { return m_text.Text; }
            set { m_text.Text = value; }
        }

        internal bool IsSelected
        {
            get { return m_selected; }
            set
            {
                m_selected = value;
                Background = value ? SystemColors.HighlightBrush : Brushes.Transparent;
                m_text.Foreground = value ? SystemColors.HighlightTextBrush : SystemColors.ControlTextBrush;
            }
        }

        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Menu menu = Parent as Menu;
            if (menu != null)
                menu.SetSelectedItem(this);
            else
                RaiseClick();
        }
    }
}
