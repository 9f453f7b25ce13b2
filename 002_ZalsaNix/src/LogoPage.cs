using System;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Windows.Media.Imaging;
using System.Windows;

namespace ZalsaNix
{
    public class LogoPage : Page
    {

        public Uri Logo { get; set; }

        public double LogoWidth { get; private set; }
        public double LogoHeight { get; private set; }

        public LogoPage(File file)
            : base(file)
        {
        }

        /// <summary>
        /// LogoWidth and LogoHeight stay zero until the first draw with a Logo set.
        /// </summary>
        protected override void OnDraw(XGraphics handle)
        {
            base.OnDraw(handle);

            if (Logo != null)
            {
                BitmapImage image = new BitmapImage(Logo);
                // The logo's right edge sits on the right margin and its top on the top margin.
                handle.DrawImage(Helper.FromBitmapSource(image), Width - Margin.Right - image.Width, Margin.Top, image.Width, image.Height);

                LogoHeight = image.Height;
                LogoWidth = image.Width;
            }
        }
    }
}
