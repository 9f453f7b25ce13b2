// Stand-in for the outside library GuiUtils: Link, a WPF text shown as a hyperlink that raises
// Click when the left mouse button is released over it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GuiUtils
{
    public class Link : TextBlock
    {
        public event MouseButtonEventHandler Click;

        public Link()
        {
            Foreground = Brushes.RoyalBlue;
            TextDecorations = System.Windows.TextDecorations.Underline;
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Click != null)
                Click(this, e);
        }
    }
}
