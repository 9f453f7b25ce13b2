using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ZalsaNix
{
    class Helper
    {
        /// <summary>
        /// Splits text into rows that each fit width, taking the longest fitting prefix at a time.
        /// </summary>
        public static string[] GetMeasureString(string text, double width, XFont font, XGraphics handle)
        {
            List<string> ret = new List<string>();
            do
            {
                bool dummy;
                string s = GetMeasureString(text, "", width, font, handle, out dummy);
                // If no character fits, the row takes one character anyway so the loop advances.
                if (s.Length == 0 && text.Length > 0) s = text.Substring(0, 1);
                ret.Add(s);
                text = text.Substring(s.Length);
            } while (text.Length > 0);


            return ret.ToArray();
        }

        /// <summary>
        /// Returns text unchanged when it fits; otherwise the longest prefix that with end appended
        /// fits width, found by binary search, and sets changed.
        /// </summary>
        public static string GetMeasureString(string text, string end, double width, XFont font, XGraphics handle, out bool changed)
        {
            changed = false;

            XSize wsize = new XSize();
            if (handle.MeasureString(text, font).Width > width)
            {
                changed = true;
                wsize.Width = width + 1;
                int max = text.Length;

                int max_except = 0;
                int min_except = 0;

                int lastmax = -1;


                while (lastmax != max || wsize.Width > width)
                {

                    wsize = handle.MeasureString(text.Substring(0, max) + end, font);


                    lastmax = max;

                    if (wsize.Width > width)
                    {
                        max_except = max;
                        // Halving the gap between the last too-wide and last fitting lengths
                        // narrows the search.
                        max -= ((max_except - min_except) / 2);
                    }
                    else
                    {
                        min_except = max;
                        max += ((max_except - min_except) / 2);
                    }

                    // When halving stalls on a too-wide length, one character is dropped per pass
                    // until it fits or reaches zero.
                    if (max == lastmax && wsize.Width > width)
                    {
                        if (max == 0)
                        {
                            // Not even the end string alone fits.
                            return "";
                        }
                        max--;
                    }

                }
                text = text.Substring(0, max) + end;
            }
            return text;
        }

        /// <summary>
        /// Draws a WPF bitmap through PDFsharp's core build, which reads images only from encoded
        /// streams: the bitmap is encoded as PNG into memory.
        /// </summary>
        public static XImage FromBitmapSource(BitmapSource source)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return XImage.FromStream(stream);
        }
    }
}
