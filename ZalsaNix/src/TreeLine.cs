using System;
using System.Collections.Generic;
using PdfSharp.Drawing;
using System.Windows;

namespace ZalsaNix
{
    public delegate ContentPage CreateNewPageEvent();
    public class TreeLine : Line
    {
        public List<TreeLine> SubLines { get; set; }
        public TreeLine()
            : base()
        {
            SubLines = new List<TreeLine>();
        }
        /// <summary>
        /// Always asks for a first page, even when content is empty.
        /// </summary>
        public static void AddToFile(List<TreeLine> content, CreateNewPageEvent newPage)
        {
            ContentPage current = newPage();
            addSubTrees(content, ref current, newPage, 0);
        }

        /// <summary>
        /// Pre-wraps each line to width; only the first row keeps the icon and extras, and children
        /// attach to the last row.
        /// </summary>
        static List<TreeLine> LineMeasure(List<TreeLine> treelines, double width, XGraphics handle)
        {
            List<TreeLine> ret = new List<TreeLine>();
            foreach (TreeLine treeline in treelines)
            {
                string[] measured;
                // Blank text becomes one empty row so it still takes a line and keeps its
                // children.
                if(!String.IsNullOrWhiteSpace(treeline.Text))
                    measured = Helper.GetMeasureString(treeline.Text, width, new XFont(treeline.FontName, treeline.FontSize), handle);
                else
                    measured = new string[]{""};

                for (int i = 0; i < measured.Length; i++)
                {
                    ret.Add(new TreeLine() { Text = measured[i], FontName = treeline.FontName, Color = treeline.Color, FontSize = treeline.FontSize, Style = treeline.Style });
                    if (i == 0)
                    {
                        ret[ret.Count - 1].Icon = treeline.Icon;
                        ret[ret.Count-1].RightAdditions = treeline.RightAdditions;
                    }
                }
                // Children follow the last wrapped row so they render after all of their parent's
                // text.
                ret[ret.Count - 1].SubLines = LineMeasure(treeline.SubLines, width, handle);
            }
            return ret;
        }

        static void addSubTrees(List<TreeLine> lines, ref ContentPage currentPage, CreateNewPageEvent newPage, int tab)
        {
            // Wrap width ignores the icon's space and the indent, so ContentPage may wrap a row
            // further at draw time.
            lines = LineMeasure(lines, currentPage.Width - currentPage.Margin.Right - currentPage.Margin.Left, XGraphics.CreateMeasureContext(new XSize(currentPage.Width, currentPage.Height), XGraphicsUnit.Point, XPageDirection.Downwards));
            for (int i = 0; i < lines.Count; i++)
            {
                // Each level of depth indents the row by one tab of spaces.
                string text = string.Format("{0}{1}", getTabs(tab), lines[i].Text);
                // A row that does not fit goes onto a fresh page from newPage; its result there is
                // not checked.
                if (!currentPage.AddLine(new Line() { Text = text, Color = lines[i].Color, FontName = lines[i].FontName, FontSize = lines[i].FontSize, Style = lines[i].Style, Icon=lines[i].Icon, RightAdditions = lines[i].RightAdditions}))
                {
                    currentPage = newPage();
                    currentPage.AddLine(new Line() { Text = text, Color = lines[i].Color, FontName = lines[i].FontName, FontSize = lines[i].FontSize, Style = lines[i].Style, Icon = lines[i].Icon, RightAdditions = lines[i].RightAdditions });
                }

                // Recursion passes currentPage by ref so children continue on whichever page their
                // parent ended on.
                addSubTrees(lines[i].SubLines, ref currentPage, newPage, tab + 1);
            }


        }
        static string getTabs(int count)
        {
            string tab = "     ";


            string ret = string.Empty;
            for (int i = 0; i < count; i++)
            {
                ret += tab;
            }
            return ret;
        }
    }

}
