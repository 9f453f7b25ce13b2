using System.Collections.Generic;
using PdfSharp.Drawing;

namespace ZalsaNix
{
    /// <summary>
    /// Lines are only collected by AddLine; they are laid out and drawn when the page is drawn.
    /// </summary>
    public class ContentPage : LogoPage
    {

        public double YOffset { get; set; }
        public double LineSpace { get; set; }
        private List<Line> m_lines;

        public ContentPage(File file)
            : base(file)
        {
            m_lines = new List<Line>();
            // LogoHeight is still zero here because Logo is set after construction; AddLine adds
            // it when it checks the room left.
            YOffset = Margin.Top + LogoHeight;
            LineSpace = 5;
        }

        public bool AddLine(string text, float fontSize, XFontStyleEx style)
        {
            return AddLine(new Line() { Text = text, Color = FontColor, Style = style, FontSize = fontSize, FontName = FontName });

        }
        public bool AddLine(string text, XFontStyleEx style)
        {
            return AddLine(new Line() { Text = text, Color = FontColor, Style = style, FontSize = FontSize, FontName = FontName });
        }

        public bool AddLine(string text, float fontSize)
        {
            return AddLine(new Line() { Text = text, Color = FontColor, Style = FontStyle, FontSize = fontSize, FontName = FontName });

        }
        public bool AddLine(string text)
        {
            return AddLine(new Line() { Text = text, Color = FontColor, Style = FontStyle, FontSize = FontSize, FontName = FontName });
        }

        /// <summary>
        /// Returns false and leaves the page unchanged when the line would reach the bottom margin;
        /// callers then start a new page.
        /// </summary>
        public bool AddLine(Line line)
        {
            bool added = false;
            XSize textsize = line.GetTextSize(Graphics);
            // Every row the line wraps into at draw time is reserved, wrapped as OnDraw does, below
            // the logo that OnDraw starts under.
            int rows = Helper.GetMeasureString(line.Text, Width - Margin.Left - (line.Icon != null ? line.Icon.PointWidth + 3 : 0) - Margin.Right, new XFont(line.FontName, line.FontSize, line.Style), Graphics).Length;
            if (YOffset + LogoHeight + rows * textsize.Height + (rows - 1) * LineSpace < Height - Margin.Bottom)
            {
                YOffset += rows * textsize.Height;
                YOffset += rows * LineSpace;
                m_lines.Add(line);
                added = true;
            }
            return added;
        }

        protected override void OnDraw(XGraphics handle)
        {
            base.OnDraw(handle);

            // Layout restarts from the top on every draw, after base.OnDraw has set LogoHeight.
            double yoffset = Margin.Top + LogoHeight;

            foreach (Line line in m_lines)
            {
                double xoffset = Margin.Left;
                XFont linefont = new XFont(line.FontName, line.FontSize, line.Style);
                XSize textsize = line.GetTextSize(handle);

                if (line.Icon != null)
                {
                    // The icon is centred on the line's text height, shifted down 2.5 points.
                    handle.DrawImage(line.Icon, xoffset, yoffset + 2.5 + (textsize.Height / 2f - line.Icon.PointHeight / 2f));
                    // Text starts 3 points after the icon, which also narrows its wrap width.
                    xoffset += line.Icon.PointWidth + 3;

                }

                if (line.RightAdditions.Count > 0)
                {
                    // Extras are laid out right to left from the right margin, each separated by
                    // 15 points.
                    double xright = this.Width - Margin.Right;
                    foreach (LineBase lb in line.RightAdditions)
                    {
                        XFont addfont = new XFont(lb.FontName, lb.FontSize, lb.Style);
                        XSize rightsize = lb.GetTextSize(handle);
                        xright -= rightsize.Width;
                        // DrawString takes a baseline, so adding the text height puts the text
                        // below yoffset.
                        handle.DrawString(lb.Text, addfont, lb.Color, xright, yoffset + textsize.Height);
                        xright -= 15;
                    }
                }



                // Each wrapped row advances by the line's full text height plus LineSpace.
                string[] measuredString = Helper.GetMeasureString(line.Text, Width - xoffset - Margin.Right, linefont, handle);

                foreach (string row in measuredString)
                {
                    handle.DrawString(row, linefont, line.Color, xoffset, yoffset + textsize.Height);
                    yoffset += textsize.Height + LineSpace;
                }

            }
        }



    }
}
