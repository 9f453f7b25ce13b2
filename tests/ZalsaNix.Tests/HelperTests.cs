using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Xunit;
using ZalsaNix;

// Pages and files hold WPF types (Thickness, BitmapImage), which do not run under Mono; the line
// wrapping that ContentPage draws with touches none, so it is tested on its own.
public class HelperTests
{
    class DejaVuResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) { return new FontResolverInfo("DejaVuSans"); }
        public byte[] GetFont(string faceName) { return System.IO.File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"); }
    }

    [Fact]
    public void WrapsTextIntoRowsThatFitAndKeepsTextThatFits()
    {
        if (GlobalFontSettings.FontResolver == null)
            GlobalFontSettings.FontResolver = new DejaVuResolver();
        XGraphics g = XGraphics.CreateMeasureContext(new XSize(595, 842), XGraphicsUnit.Point, XPageDirection.Downwards);
        XFont font = new XFont("Arial", 12, XFontStyleEx.Regular);
        string text = "The quick brown fox jumps over the lazy dog and runs on across the field.";

        string[] rows = Helper.GetMeasureString(text, 100, font, g);
        Assert.True(rows.Length > 1);
        Assert.Equal(text, string.Concat(rows));
        Assert.All(rows, r => Assert.True(g.MeasureString(r, font).Width <= 100));

        Assert.Equal(new[] { text }, Helper.GetMeasureString(text, 1000, font, g));

        // A width narrower than one character, as beside a wide icon, still ends: a character a row.
        string[] narrow = null;
        var wrap = System.Threading.Tasks.Task.Run(() => narrow = Helper.GetMeasureString("abc", 1, font, g));
        Assert.True(wrap.Wait(10000));
        Assert.Equal(new[] { "a", "b", "c" }, narrow);
    }
}
