/*
 * Renders scope plugins against a fixed one-line frame and probes the 512×512 bitmap they draw.
 * Draw builds the same 64 pixels both as ARGB and as BT.601 full-range AYUV, then runs one OnLoad,
 * OnFrame, OnUnload cycle. The tests check exact colours at fixed points or look for trace pixels
 * close to where each bar's level should land.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ISoftScopePlugin;
using Xunit;

public class ScopePluginTests
{
    // One scan line: red bar then grey bar, as the host hands it over.
    static Bitmap Draw(ISoftScopePlugin.ISoftScopePlugin plugin)
    {
        // Samples 0–31 are red and 32–63 grey, and the stride passed below is 64 × 4 bytes.
        Color[] line = new Color[64];
        AYUV[] yuv = new AYUV[line.Length];
        for (int i = 0; i < line.Length; i++)
        {
            line[i] = i < 32 ? Color.FromArgb(255, 0, 0) : Color.FromArgb(128, 128, 128);
            yuv[i] = AYUV.FromColor(line[i], ColorSpace.YCbCr_BT601, NominalRange.Range0to255);
        }
        ARGBImageInfo argb = new ARGBImageInfo(null, line.Length, 1, line.Length * 4, IntPtr.Zero, IntPtr.Zero, line, 0);
        AYUVImageInfo ayuv = new AYUVImageInfo(line.Length, 1, line.Length * 4, IntPtr.Zero, IntPtr.Zero, yuv, 0);
        // The same 512 by 512 size is also passed to OnFrame as the drawing area.
        Bitmap scope = new Bitmap(512, 512);
        using (Panel panel = new Panel())
        using (Graphics g = Graphics.FromImage(scope))
        {
            plugin.OnLoad();
            plugin.OnFrame(argb, ayuv, ColorSpace.YCbCr_BT601, panel, 512, 512, g);
            plugin.OnUnload();
        }
        return scope;
    }

    static bool Near(Bitmap b, int x, int y, Func<Color, bool> match)
    {
        // Searching a 5×5 square absorbs rounding in where a point is plotted; x and y must sit at
        // least 2 pixels inside the bitmap, or GetPixel throws.
        for (int dx = -2; dx <= 2; dx++)
            for (int dy = -2; dy <= 2; dy++)
                if (match(b.GetPixel(x + dx, y + dy))) return true;
        return false;
    }

    /// <summary>
    /// Thresholds instead of exact colours, so any mostly green or mostly red pixel counts.
    /// </summary>
    static bool Green(Color c) { return c.G > 60 && c.R < 40 && c.B < 40; }
    static bool Red(Color c) { return c.R > 150 && c.G < 40 && c.B < 40; }

    [Fact]
    public void VectorScopeDrawsTargetsAndTheChromaTrace()
    {
        Bitmap b = Draw(new VectorYUV());
        Assert.Equal(Color.FromArgb(235, 16, 16), b.GetPixel(195, 101));
        Assert.Equal(Color.FromArgb(16, 16, 235), b.GetPixel(403, 283));
        // The red bar's chroma (Cb 90, Cr 239) lands on the 235 red target; grey sits at the centre.
        Assert.True(Near(b, 203, 101, Green));
        Assert.True(Near(b, 229, 178, Green));
        Assert.Equal(Color.FromArgb(0, 0, 0), b.GetPixel(100, 450));
    }

    [Theory]
    [InlineData(typeof(WaveFormY), 81, 125, 480, 42)]
    [InlineData(typeof(WaveFormCb), 90, 127, 480, 32)]
    [InlineData(typeof(WaveFormCr), 239, 127, 480, 32)]
    public void WaveformDrawsItsLimitsAndTheLevelOfEachBar(Type plugin, int red, int grey, int low, int high)
    {
        Bitmap b = Draw((ISoftScopePlugin.ISoftScopePlugin)Activator.CreateInstance(plugin));
        Assert.True(Near(b, 100, low, Red));
        Assert.True(Near(b, 100, high, Red));
        // Levels are plotted from the bottom at two rows per step: Y of red is 81, which lands on
        // row 512 - 162 = 350, and grey 125 lands on row 262.
        Assert.True(Near(b, 100, 512 - red * 2, Green));
        Assert.True(Near(b, 400, 512 - grey * 2, Green));
        // x 100 lies in the left half where the red bar is drawn and x 400 in the right half where
        // the grey bar is, so the grey column must not show red's level.
        Assert.False(Near(b, 400, 512 - red * 2, Green));
    }
}
