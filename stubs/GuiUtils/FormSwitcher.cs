// Stand-in for the outside library GuiUtils: FormSwitcher, a WPF host that shows one page
// (UserControl) at a time and slides the new page in.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GuiUtils
{
    public class FormSwitcher : ContentControl
    {
        /// <summary>The side the shown page moves towards while it slides in.</summary>
        public enum MoveingTypes { Left, Right }

        private static readonly Duration SLIDE_TIME = new Duration(TimeSpan.FromMilliseconds(250));

        public FormSwitcher()
        {
            ClipToBounds = true;
        }

        /// <summary>Shows the page coming in from the right.</summary>
        public void ShowForm(UserControl form)
        {
            ShowForm(form, MoveingTypes.Right);
        }

        /// <summary>
        /// Shows the page; Left slides it in from the left (going back), Right from the right.
        /// A page still shown by another switcher is taken from it first.
        /// </summary>
        public void ShowForm(UserControl form, MoveingTypes moveing)
        {
            if (Content == form)
                return;
            ContentControl oldHost = form.Parent as ContentControl;
            if (oldHost != null)
                oldHost.Content = null;
            Content = form;

            TranslateTransform slide = new TranslateTransform();
            form.RenderTransform = slide;
            double from = moveing == MoveingTypes.Left ? -ActualWidth : ActualWidth;
            slide.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(from, 0, SLIDE_TIME));
        }
    }
}
