/*
 * Feeds hand-written trace text to XperfParser with the sample EventList.xml and TestCases.xml,
 * then reads back the PlayVideo measurements. ParseLog writes the lines to a temp file, parses it,
 * and returns the measurements in list order, with Startup first and the CPU figure second.
 * Results are keyed in upper case, so the lookup key is "PLAYVIDEO".
 */
using System;
using System.Collections;
using System.IO;
using MceHost.Performance;
using Xunit;

public class XperfParserTests
{
    /// <summary>
    /// Four levels up from the test binaries' folder to the examples folder.
    /// </summary>
    internal static readonly string Samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../examples/XperfInfoExample");

    static Measurement[] ParseLog(params string[] lines)
    {
        string log = Path.GetTempFileName();
        File.WriteAllLines(log, lines);
        XperfParser parser = new XperfParser(Path.Combine(Samples, "EventList.xml"));
        Hashtable result = parser.Parse(log, Path.Combine(Samples, "TestCases.xml"));
        File.Delete(log);
        TestCase tc = (TestCase)result["PLAYVIDEO"];
        return (Measurement[])tc.Measurements.ToArray(typeof(Measurement));
    }

    [Fact]
    public void ElapsedTimeAndCpuUsageComeFromTheEventsBetweenTheMarks()
    {
        // Busy_Before and Busy_After fall outside the marks at 100 and 4000, so they must not
        // count.
        Measurement[] m = ParseLog("header", "EndHeader",
            "eHome, 50, Busy_Before",
            "Mark, 100, PlayVideo",
            "eHome, 1200, Play_Start",
            "eHome, 1300, Busy_1",
            "eHome, 1400, Idle",
            "eHome, 3545, Play_End",
            "eHome, 3600, Busy_2",
            "Mark, 4000, PlayVideo_END",
            "eHome, 5000, Busy_After");
        Assert.Equal("Startup", m[0].Name);
        // Startup is Play_End minus Play_Start, 3545 - 1200 = 2345, and it comes back unformatted.
        Assert.Equal("2345", m[0].Value);
        Assert.Equal("40.000", m[1].Value);

        // The start mark may carry the "_Start" suffix.
        m = ParseLog("EndHeader", "Mark, 1, PlayVideo_Start", "eHome, 10, Play_Start", "eHome, 25, Play_End", "Mark, 30, PlayVideo_END");
        // 25 - 10 = 15, measured between the same two events inside marks at 1 and 30.
        Assert.Equal("15", m[0].Value);
    }

    [Fact]
    public void DataOfADoubleTypeIsCloned()
    {
        ETWEventData data = new ETWEventData();
        data.Value = 2.5;
        Assert.Equal(2.5, ((ETWEventData)data.Clone()).Value);
    }

    [Fact]
    public void MissingEventsLeaveNoValue()
    {
        Measurement[] m = ParseLog("EndHeader", "Mark, 1, PlayVideo", "eHome, 10, Play_Start", "Mark, 2, PlayVideo_END");
        // With no Play_End, Startup stays null while the CPU figure still reads "0.000".
        Assert.Null(m[0].Value);
        Assert.Equal("0.000", m[1].Value);
        // A log with no EndHeader line is refused with a plain Exception.
        Assert.Throws<Exception>(() => ParseLog("no header", "Mark, 1, PlayVideo"));
    }

    [Fact]
    public void MalformedListsAreRefused()
    {
        string bad = Path.GetTempFileName();
        File.WriteAllText(bad, "<EventList><Event Name=\"e\"><Data Name=\"d\"><Column>1</Column><Type>Float</Type></Data></Event></EventList>");
        Exception e = Assert.Throws<Exception>(() => new XperfParser(bad));
        Assert.Equal("Unrecogized type: Float", e.Message);
        bad = Path.GetTempFileName();
        File.WriteAllText(bad, "<TestCaseList><TestCase Name=\"t\"><Measurement Name=\"m\"><Type>CPUUsage</Type><Event Name=\"nope\"/></Measurement></TestCase></TestCaseList>");
        e = Assert.Throws<Exception>(() => new XperfParser(Path.Combine(Samples, "EventList.xml"), bad));
        // The unknown event name is reported in upper case, as the list was read.
        Assert.Equal("Unrecognized Event: NOPE", e.Message);
    }
}
