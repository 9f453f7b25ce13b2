using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Windows;

namespace ZalsaNix
{
    /// <summary>
    /// A page registers itself with its file and adds a PDF page on construction, so creating one
    /// always grows the document.
    /// </summary>
    public class Page
    {
        public string FontName { get; set; }
        public float FontSize { get; set; }
        public XFontStyleEx FontStyle { get; set; }

        public XBrush FontColor { get; set; }

        public Thickness Margin { get { return BaseFile.Margin; } }
        public double Width { get { return BasePage.Width.Value; } }
        public double Height { get { return BasePage.Height.Value; } }

        public File BaseFile { get; private set; }
        protected XGraphics Graphics { get; set; }
        internal PdfPage BasePage { get; set; }

        public XColor Color { get; set; }

        public Page(File file)
        {
            Color = XColors.White;
            BaseFile = file;

            // Order in Pages is the order in which File.Create draws the pages.
            BaseFile.Pages.Add(this);

            BasePage = BaseFile.Document.AddPage();
            Graphics = XGraphics.FromPdfPage(BasePage);

            // Font settings are copied once; later changes on the file do not reach existing
            // pages.
            FontColor = file.FontColor;
            FontName = file.FontName;
            FontSize = file.FontSize;
            FontStyle = file.FontStyle;
        }

        public void Draw()
        {
            OnDraw(Graphics);
        }

        protected virtual void OnDraw(XGraphics handle)
        {
            // Filling the page rectangle paints the whole page in Color before subclasses draw over it.
            Graphics.DrawRectangle(new XSolidBrush(Color), 0, 0, Width, Height);
        }
    }
}
