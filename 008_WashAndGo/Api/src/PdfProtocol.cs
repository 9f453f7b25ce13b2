using System;
using System.Collections.Generic;
using PdfSharp.Fonts;
using ZalsaNix;

namespace WashAndGo.Api
{
    /// <summary>
    /// Writes the lines of a protocol as a PDF file through ZalsaNix, a new page whenever one is
    /// full.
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
            var page = new ContentPage(file);
            foreach (string line in lines)
            {
                if (!page.AddLine(line))
                {
                    page = new ContentPage(file);
                    page.AddLine(line);
                }
            }
            file.Create().Save(pdfFile);
        }
    }
}
