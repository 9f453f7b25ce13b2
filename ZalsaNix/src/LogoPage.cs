using System;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Windows.Media.Imaging;
using System.Windows;

namespace ZalsaNix
{
    public class LogoPage : Page
    {

        private Uri m_logo;
        /// <summary>
        /// Setting a logo measures it, so the room it takes is known before the page is drawn.
        /// </summary>
        public Uri Logo
        {
            get { return m_logo; }
            set
            {
                m_logo = value;
                BitmapImage image = value != null ? new BitmapImage(value) : null;
                LogoHeight = image != null ? image.Height : 0;
                LogoWidth = image != null ? image.Width : 0;
            }
        }

        public double LogoWidth { get; private set; }
        public double LogoHeight { get; private set; }

        public LogoPage(File file)
            : base(file)
        {
        }

        /// <summary>
        /// LogoWidth and LogoHeight, measured when Logo is set, are zero while none is set.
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
