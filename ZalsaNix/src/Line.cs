using System.Collections.Generic;
using PdfSharp.Drawing;

namespace ZalsaNix
{
    /// <summary>
    /// Defaults are Arial 12 regular black; pages override them through their own AddLine
    /// overloads.
    /// </summary>
    public class LineBase
    {
        public XImage Icon { get; set; }
        public string Text { get; set; }
        public string FontName { get; set; }
        public float FontSize { get; set; }
        public XFontStyleEx Style { get; set; }
        public XBrush Color { get; set; }
        public LineBase()
        {
            FontName = "Arial";
            FontSize = 12f;
            Style = XFontStyleEx.Regular;

            Color = XBrushes.Black;
        }

        /// <summary>
        /// A new font is built per call, so the size reflects the current font properties.
        /// </summary>
        public XSize GetTextSize(XGraphics handle)
        {
            return handle.MeasureString(Text, new XFont(FontName, FontSize, Style));
        }
    }

    /// <summary>
    /// RightAdditions are drawn right-aligned on the same row as Text.
    /// </summary>
    public class Line : LineBase
    {
        public List<LineBase> RightAdditions { get; set; }
        public Line()
            : base()
        {
            RightAdditions = new List<LineBase>();
        }
    }
}
