/*
 * Drives CPMonitor's forms and decoders directly and reads their private controls through
 * reflection. It covers EventMonitor filtering and pausing, the CCIMonitor bit labels,
 * LicenseExtrapolator names and limits, RatingsConverter encoding and naming, and saving and
 * loading CPSettings.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CPMonitor;
using Xunit;

public class CPMonitorRulesTests
{
    static T Get<T>(object o, string field)
    {
        // GetField returns null for a wrong name, so a renamed control makes this throw
        // NullReferenceException.
        return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    [Fact]
    public void EventMonitorFiltersByTypeAndHoldsEventsWhilePaused()
    {
        EventMonitor monitor = new EventMonitor();
        monitor.Show();
        RichTextBox text = Get<RichTextBox>(monitor, "textBox1");
        // With default settings, events of type 0 and 117 are not written, while type 42 is, with
        // each dword in hex.
        monitor.DisplayEvent(0, 1, 0, 0, 0, 0, 0);
        monitor.DisplayEvent(117, 1, 0, 0, 0, 0, 0);
        monitor.DisplayEvent(42, 255, 0, 0, 0, 0, 0);
        Assert.EndsWith("Received event of type 42: dw1=0xFF, dw2=0x0, dw3=0x0, dw4=0x0, dw5=0x0, dw6=0x0", text.Text);
        Assert.DoesNotContain("type 0", text.Text);
        Assert.DoesNotContain("type 117", text.Text);

        // After CCIData is set, a type-0 event sent while paused is held. It is written when Pause
        // is clicked again, even though Clear was clicked in between, and the button text returns
        // to "Pause".
        typeof(EventMonitor).GetField("CCIData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(monitor, true);
        Get<Button>(monitor, "Pause_Button").PerformClick();
        monitor.DisplayEvent(0, 2, 0, 0, 0, 0, 0);
        Assert.DoesNotContain("type 0", text.Text);
        Get<Button>(monitor, "Clear_Button").PerformClick();
        Get<Button>(monitor, "Pause_Button").PerformClick();
        Assert.Contains("type 0: dw1=0x2", text.Text);
        Assert.Equal("Pause", Get<Button>(monitor, "Pause_Button").Text);
        monitor.Close();
    }

    [Fact]
    public void CciMonitorDecodesEachFlagAndTheMethod()
    {
        CCIMonitor monitor = new CCIMonitor();
        // The eight flag labels, read in this order, spell the bits of the low byte 0xA6 from high
        // to low. byte3_label shows byte 3 (0x01) lowest bit first, as 10000000, and the top byte
        // 1 names method 1.
        monitor.DwordEvent(0x010000A6);
        string[] flags = { "Rubustness_Label", "CopyDefault_Label", "BFRCFlag_Label", "CITFlag_Label", "APS1_Label", "APS2_Label", "TypeSpecific1_Label", "TypeSpecific2_Label" };
        Assert.Equal("10100110", string.Concat(Array.ConvertAll(flags, f => Get<Label>(monitor, f).Text)));
        Assert.Equal("1 (Hardware Macrovision)", Get<Label>(monitor, "CPMethod_Label").Text);
        Assert.Equal("10000000", Get<Label>(monitor, "byte3_label").Text);

        Get<Label>(monitor, "byte0_label").Text = "kept";
        // Sending the same dword again leaves byte0_label as it was, so a repeated value does not
        // rewrite the labels.
        monitor.DwordEvent(0x010000A6);
        Assert.Equal("kept", Get<Label>(monitor, "byte0_label").Text);
        // Method 9 shows without a name. byte3_label shows 0x09 lowest bit first as 10010000.
        monitor.DwordEvent(0x09000000);
        Assert.Equal("9", Get<Label>(monitor, "CPMethod_Label").Text);
        Assert.Equal("10010000", Get<Label>(monitor, "byte3_label").Text);
    }

    static LicenseExtrapolator License(uint cci)
    {
        LicenseExtrapolator license = new LicenseExtrapolator();
        license.Extrapolate(cci);
        return license;
    }

    [Theory]
    [InlineData(0x01000004u, "MV AGC Unsecure")]
    [InlineData(0x01000084u, "MV AGC Secure")]
    [InlineData(0x02000003u, "CN APS(0,0) Unsecure")]
    [InlineData(0x0200008Fu, "CN APS(1,1) Secure")]
    public void AnalogLicensesAreNamed(uint cci, string name)
    {
        // In these cases the top byte picks MV (1) or CN (2), and bit 0x80 of the low byte picks
        // Secure over Unsecure.
        LicenseExtrapolator license = License(cci);
        Assert.Equal(name, license.LicenseName);
        Assert.NotEqual(-1, license.CDV);
    }

    [Fact]
    public void DigitalLicensesSetTheirRestrictions()
    {
        // Low bytes 0x40, 0x50 and 0x13 under top byte 4 give the three restriction strings.
        Assert.Equal("VGA-STDDEF", License(0x04000040).OutputRestriction);
        Assert.Equal("VGA-STDDEF; 520k p/f", License(0x04000050).OutputRestriction);
        Assert.Equal("VGA-STDDEF; 52k p/f", License(0x04000013).OutputRestriction);
        LicenseExtrapolator free = License(0x04000000);
        Assert.True(free.AllowCopy);
        // -1 stands for the copy count in the unrestricted case.
        Assert.Equal(-1, free.CopyCount);
        // CDV is -1 for 0x04000005, for zero and for 0x01000000, but not for 0x05000000.
        Assert.Equal(-1, License(0x04000005).CDV);
        Assert.Equal(-1, License(0x00000000).CDV);
        Assert.Equal(-1, License(0x01000000).CDV);
        Assert.NotEqual(-1, License(0x05000000).CDV);
    }

    [Fact]
    public void RatingsAreNamedBySystemLevelAndAttributes()
    {
        RatingsConverter ratings = new RatingsConverter();
        // Dword bytes come out lowest first: 0x00020301 gives {1,3,2,0}, and EncodeDword reverses
        // this.
        Assert.Equal(new byte[] { 1, 3, 2, 0 }, RatingsConverter.DecodeDword(0x00020301));
        Assert.Equal(0x00020301u, RatingsConverter.EncodeDword(new byte[] { 1, 3, 2, 0 }));
        // Bytes 1, 3, 2 give "TV-G-V". A third byte of 1 gives "Blocked" instead of an attribute.
        // System 2 with level 1 names Canadian English C. Level 0x60 is invalid for TV, and system
        // 0x50 is unknown.
        Assert.Equal("TV-G-V", ratings.ProcessRatings(0x00020301));
        Assert.Equal("TV-G-Blocked", ratings.ProcessRatings(0x00010301));
        Assert.Equal("Canadian_English-C", ratings.ProcessRatings(0x00000102));
        Assert.StartsWith("TV-Invalid", ratings.ProcessRatings(0x00006001));
        Assert.StartsWith("Unknown", ratings.ProcessRatings(0x00000050));
    }

    [Fact]
    public void SettingsSaveAndLoad()
    {
        string file = Path.GetTempFileName();
        CPSettings settings = new CPSettings();
        settings.COPPData[5][4] = true;
        settings.Save(file);
        CPSettings loaded = new CPSettings();
        loaded.Load(file);
        Assert.True(loaded.COPPData[5][4]);
        Assert.False(loaded.COPPData[0][0]);

        // Loading a missing file keeps the values already held instead of resetting them.
        loaded.Load(file + ".missing");
        Assert.True(loaded.COPPData[5][4]);
        File.WriteAllText(file, "<CPSettings>");
        // A truncated file throws InvalidOperationException instead of loading partial settings.
        Assert.Throws<InvalidOperationException>(() => loaded.Load(file));
    }
}
