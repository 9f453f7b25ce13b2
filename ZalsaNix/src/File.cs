using System.Collections.Generic;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.Windows;

namespace ZalsaNix
{
    /// <summary>
    /// Holds the PDF document and the defaults pages copy when they are created.
    /// </summary>
    public class File
    {
        public Thickness Margin { get; set; }
        internal PdfDocument Document { get; private set; }
        public List<Page> Pages { get; private set; }

        public string FontName { get; set; }
        public float FontSize { get; set; }
        public XFontStyleEx FontStyle { get; set; }

        public XBrush FontColor { get; set; }

        public File()
        {
            Document = new PdfDocument();
            Pages = new List<Page>();
            // Left, top, right and bottom margins in points; the bottom is larger to leave room
            // below content.
            Margin = new Thickness(40, 40, 40, 80);


            FontName = "Arial";
            FontSize = 12;
            FontStyle = XFontStyleEx.Regular;

            FontColor = XBrushes.Black;
        }
        
        /// <summary>
        /// Pages are drawn only here, so content added after Create is not rendered by it.
        /// </summary>
        public virtual PdfDocument Create()
        {
            foreach (Page page in Pages)
            {
                page.Draw();
            }
            return Document;
        }
    }
}
