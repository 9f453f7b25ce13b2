/*
 * A numeric input that keeps a scroll bar and a text box in step. The scroll bar holds the value
 * as a double, and the integer properties read it truncated. Its change handler snaps small moves
 * to whole steps, rewrites the text and raises ValueChanged. Typed text flows back the other way
 * by being parsed into Value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Controls
{
    public partial class VisualInteger : UserControl
    {
        public event EventHandler ValueChanged;

        public int Maximum
        {
            get { return (int)m_scrollBar.Maximum; }
            set { m_scrollBar.Maximum = value; }
        }

        public int Minimum
        {
            get { return (int)m_scrollBar.Minimum; }
            set { m_scrollBar.Minimum = value; }
        }

        public int Value
        {
            get { return (int)m_scrollBar.Value; }
            set { m_scrollBar.Value = value; }
        }

        public VisualInteger()
        {
            InitializeComponent();
        }

        private void display()
        {
            m_textBox.Text = Value.ToString();
        }

        private void m_scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double delta = e.NewValue - e.OldValue;
            // Moves under half a unit are pushed a whole step: from 5 to 4.9 sets 4, and from 5 to
            // 5.1 sets 6. That set re-enters this handler with a larger delta, so display and
            // ValueChanged run in the inner call and again here.
            if (delta < 0.5 && delta > -0.5)
            {
                if (e.NewValue < e.OldValue)
                {
                    // From the old whole value: Value already reads the lowered one, 4.9 as 4.
                    m_scrollBar.Value = (int)e.OldValue - 1;
                }
                else if (e.NewValue > e.OldValue)
                {
                    m_scrollBar.Value = Value + 1;
                }
            }
            display();
            if (ValueChanged != null)
            {
                ValueChanged(this, null);
            }
        }

        private void m_textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank text is left alone so the field can be cleared while typing.
            if (!string.IsNullOrWhiteSpace(m_textBox.Text))
            {
                try
                {
                    Value = int.Parse(m_textBox.Text);
                }
                catch
                {
                    // Unparsable or overflowing input makes int.Parse throw, and the text is reset
                    // to the current Value.
                    display();
                }
            }
        }
    }
}
