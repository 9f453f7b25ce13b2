// Stand-in for the outside library GuiUtils: SideMenu.Menu, a WPF column of menu items of which
// one is selected; selecting an item raises its Click.
using System.Windows.Controls;

namespace GuiUtils.SideMenu
{
    public class Menu : StackPanel
    {
        private Item m_selected;

        /// <summary>Marks the item as the selected one and raises its Click.</summary>
        public void SetSelectedItem(Item item)
        {
            if (m_selected != null)
                m_selected.IsSelected = false;
            m_selected = item;
            item.IsSelected = true;
            item.RaiseClick();
        }
    }
}
