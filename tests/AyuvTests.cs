/*
 * Checks how AYUV converts between RGB and Y/Cb/Cr for each colour space and nominal range. It
 * also checks how a packed 32-bit value maps to its four bytes, and which colour space and range
 * combinations throw.
 */
using System;
using System.Drawing;
using ISoftScopePlugin;
using Xunit;

public class AyuvTests
{
    [Theory]
    [InlineData(ColorSpace.YCbCr_BT601, NominalRange.Range0to255, 81, 90, 239)]
    [InlineData(ColorSpace.YCbCr_BT601, NominalRange.Range16to235, 76, 84, 255)]
    [InlineData(ColorSpace.YCbCr_BT709, NominalRange.Range0to255, 62, 102, 239)]
    [InlineData(ColorSpace.YCbCr_BT709, NominalRange.Range16to235, 54, 98, 255)]
    [InlineData(ColorSpace.YUV, NominalRange.Range0to255, 76, 90, 255)]
    public void RedConvertsInEachSpaceAndRange(ColorSpace cs, NominalRange range, int y, int cb, int cr)
    {
        // Pure red gives a different Y, Cb, Cr triple in each case; the expected values come from
        // the InlineData rows above.
        AYUV red = AYUV.FromColor(Color.FromArgb(255, 0, 0), cs, range);
        Assert.Equal(new[] { y, cb, cr }, new int[] { red.Y, red.Cb, red.Cr });
    }

    [Fact]
    public void ColourRoundTripsThroughBT601StudioRangeAndPlainYUV()
    {
        AYUV red = AYUV.FromColor(Color.FromArgb(200, 40, 90), ColorSpace.YCbCr_BT601, NominalRange.Range0to255);
        Color back = red.ToColor(ColorSpace.YCbCr_BT601, NominalRange.Range0to255);
        // Each channel is allowed ±3 to absorb rounding on the way there and back.
        Assert.InRange(back.R, 197, 203);
        Assert.InRange(back.G, 37, 43);
        Assert.InRange(back.B, 87, 93);

        // Plain YUV keeps negative chroma (U here).
        back = AYUV.FromColor(Color.FromArgb(200, 150, 40), ColorSpace.YUV, NominalRange.Range0to255).ToColor(ColorSpace.YUV, NominalRange.Range0to255);
        Assert.InRange(back.R, 197, 203);
        Assert.InRange(back.G, 147, 153);
        Assert.InRange(back.B, 37, 43);
    }

    [Fact]
    public void PackedValueKeepsByteOrder()
    {
        // The lowest byte is A, then Y, U, V: 0x04030201 gives A=1, Y=2, U=3, V=4, and ToUInt32
        // packs them back into the same value.
        AYUV p = new AYUV(0x04030201u);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { p.A, p.Y, p.U, p.V });
        Assert.Equal(0x04030201u, p.ToUInt32());
        AYUV fromArgb = AYUV.FromARGB(0x00FFFF00u, ColorSpace.YUV, NominalRange.Range0to255);
        // The packed ARGB overload must match the four-component one with A=0, R=255, G=255, B=0,
        // so 0x00FFFF00 reads A from the top byte, then R, G, B.
        Assert.Equal(AYUV.FromARGB(0, 255, 255, 0, ColorSpace.YUV, NominalRange.Range0to255).ToUInt32(), fromArgb.ToUInt32());
    }

    [Fact]
    public void NoneAndUnsupportedRangesThrow()
    {
        AYUV p = new AYUV(0, 128, 128, 128);
        Assert.Throws<NotSupportedException>(() => AYUV.FromColor(Color.Red, ColorSpace.None, NominalRange.Range0to255));
        Assert.Throws<NotSupportedException>(() => AYUV.FromColor(Color.Red, ColorSpace.YCbCr_BT709, NominalRange.None));
        // Plain YUV is accepted only with Range0to255.
        Assert.Throws<NotSupportedException>(() => AYUV.FromColor(Color.Red, ColorSpace.YUV, NominalRange.Range16to235));
        Assert.Throws<NotSupportedException>(() => p.ToColor(ColorSpace.None, NominalRange.Range0to255));
        Assert.Throws<NotSupportedException>(() => p.GetGreen(ColorSpace.YCbCr_BT601, NominalRange.None));
        // A zero pointer is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => AYUV.FromBuffer(IntPtr.Zero, 0));
    }
}
