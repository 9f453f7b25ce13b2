using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Fonts;
using ZalsaNix;

namespace WashAndGo.Api
{
    /// <summary>
    /// Writes the lines of a protocol as a PDF file through ZalsaNix, wrapped to the page width, a
    /// new page whenever one is full.
    /// </summary>
    internal static class PdfProtocol
    {
        static PdfProtocol()
        {
            // PDFsharp's core build finds no fonts by itself; on Windows it may take the system's.
            if (GlobalFontSettings.FontResolver == null && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            }
        }

        public static void Write(IEnumerable<string> lines, string pdfFile)
        {
            var file = new File();
            // TreeLine wraps each line to the page width before placing its rows, so every row
            // gets a place.
            TreeLine.AddToFile(lines.Select(line => new TreeLine { Text = line }).ToList(), () => new ContentPage(file));
            file.Create().Save(pdfFile);
        }
    }
}
