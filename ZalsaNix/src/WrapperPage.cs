using System;
using PdfSharp.Drawing;
using System.Windows.Media.Imaging;

namespace ZalsaNix
{
    /// <summary>
    /// Draws Text centred on the page, with the optional image stacked centred above it.
    /// </summary>
    public class WrapperPage : LogoPage
    {
        public Uri Image { get; set; }
        public string Text { get; set; }
        
        public WrapperPage(File file)
            : base(file)
        {
            Text = String.Empty;

            FontSize = 20;
            FontStyle = XFontStyleEx.Bold;
        }

        protected override void OnDraw(XGraphics handle)
        {
            base.OnDraw(handle);


            double blockHeight = 0;
            BitmapImage bitmap = null;
            if (Image != null)
            {
                bitmap = new BitmapImage(Image);
                // The image height counts towards the block height used for vertical centring.
                blockHeight = bitmap.Height;
                
            }
            XFont font = new XFont(FontName, FontSize, FontStyle); 
            XSize textsize = handle.MeasureString(Text,font);

            blockHeight += textsize.Height;
            if (bitmap != null)
            {
                handle.DrawImage(Helper.FromBitmapSource(bitmap), Width / 2 - bitmap.Width / 2, Height / 2 - blockHeight / 2);
            }
            // Text sits at the bottom of the centred block, below the image: DrawString takes a
            // baseline, which is half the combined height below the centre.
            handle.DrawString(Text, font, FontColor,Width/2-textsize.Width/2,Height/2+blockHeight/2);

        }

    }

}
