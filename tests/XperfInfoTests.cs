/*
 * Runs full XperfInfo sessions against a throwaway tools folder that holds executable copies of
 * the xperfinfo and pfpurge.exe stubs and the sample event and test-case lists. Session calls the
 * steps in a fixed order and appends the trace lines to eHome.etl between MarkStart and MarkEnd.
 * It then loads the results XML the session wrote, and the tests read measurements, comments and
 * the saved trace files from it. Feedback messages go into a list on the test instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MceHost.Performance;
using Xunit;

public class XperfInfoTests
{
    readonly List<string> feedback = new List<string>();

    // A tools folder, its name holding a space, with the stand-ins for xperfinfo and pfpurge.exe
    // and the sample lists.
    internal static string ToolsFolder()
    {
        // A random suffix keeps each call's folder apart, and the space in the name puts paths
        // containing spaces through every tool call.
        string tools = Path.Combine(Path.GetTempPath(), "my tools-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tools);
        foreach (string file in new[] { "../../stubs/xperfinfo", "../../stubs/pfpurge.exe", "EventList.xml", "TestCases.xml" })
            File.Copy(Path.Combine(XperfParserTests.Samples, file), Path.Combine(tools, Path.GetFileName(file)));
        foreach (string file in new[] { "xperfinfo", "pfpurge.exe" })
            System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(tools, file) + "\"").WaitForExit();
        return tools;
    }

    XmlDocument Session(string tools, bool passed, params string[] events)
    {
        XperfInfo perf = new XperfInfo();
        perf.Feedback += (s, e) => feedback.Add(e.Message);
        Assert.True(perf.Initialize(false, tools));
        perf.PurgeMemory();
        perf.Start(7, "PlayVideo");
        perf.MarkStart("PlayVideo", "playing a video");
        // Appended after MarkStart and before MarkEnd, so the lines fall between the marks.
        File.AppendAllLines(Path.Combine(tools, "eHome.etl"), events);
        perf.MarkEnd("PlayVideo");
        perf.Stop();
        perf.LogResult(passed);
        perf.Close();
        XmlDocument summary = new XmlDocument();
        summary.Load(perf.ResultsXMLFilePath);
        return summary;
    }

    [Fact]
    public void EventsBetweenTheMarksGiveTheTestCaseResult()
    {
        string tools = ToolsFolder();
        XmlDocument summary = Session(tools, true, "eHome, 200, Play_Start", "eHome, 300, Busy_1", "eHome, 1450, Play_End");

        // The result is picked out by both the test-case name and the Id given to Start.
        XmlElement result = (XmlElement)summary.SelectSingleNode("/PerfSummaryResults/TestCaseResult[@name='PlayVideo'][@Id='7']");
        XmlElement elapsed = (XmlElement)result.SelectSingleNode("TestCaseMarker/Measurement[@perfcountername='Elapsed Time']");
        // Play_Start at 200 and Play_End at 1450 are 1250 apart, which is reported as "1.250" with
        // unit ms.
        Assert.Equal("1.250", elapsed.InnerText);
        Assert.Equal("ms", elapsed.GetAttribute("unit"));
        Assert.Equal("33.333", result.SelectSingleNode("TestCaseMarker/Measurement[@perfcountername='CPUUsage']").InnerText);
        // The trace for the test case is kept under results with a name starting with the
        // test-case name.
        Assert.Single(Directory.GetFiles(Path.Combine(tools, "results"), "PlayVideo-*.etl"));
        Assert.Contains("eHome, 200, Play_Start", File.ReadAllText(Directory.GetFiles(Path.Combine(tools, "results"), "PlayVideo-*.txt")[0]));
        // The message ends in "\n", so the match must include it.
        Assert.Contains("Performance results for this testcase SUCCESSFULLY appended to results XML file\n", feedback);
    }

    [Fact]
    public void LogResultReportsFailedTestCasesAndMissingResults()
    {
        XmlDocument summary = Session(ToolsFolder(), true);
        // A passed test with no events gets a FAILED comment and no marker.
        Assert.Contains("Performance FAILED", summary.SelectSingleNode("//TestCaseResult/comment()").Value);
        Assert.Null(summary.SelectSingleNode("//TestCaseMarker"));

        // A failed test that has events gets a warning at the root, and Startup is 450 - 200 =
        // 250, shown as "0.250".
        summary = Session(ToolsFolder(), false, "eHome, 200, Play_Start", "eHome, 450, Play_End");
        Assert.Contains("Warning: Test case failed but performance may have some results", summary.SelectSingleNode("/PerfSummaryResults/comment()").Value);
        Assert.Equal("0.250", summary.SelectSingleNode("//Measurement[@name='Startup']").InnerText);
    }

    [Fact]
    public void ToolsShareThatIsNotFoundFailsInitialize()
    {
        string tools = ToolsFolder();
        XperfInfo perf = new XperfInfo();
        perf.Feedback += (s, e) => feedback.Add(e.Message);
        // Initialize(true, ...) fails even though the folder exists, and reports it through
        // Feedback; the second instance has no subscriber, so only the first adds to feedback.
        Assert.False(perf.Initialize(true, tools));
        Assert.False(new XperfInfo().Initialize(false, Path.Combine(tools, "missing")));
        Assert.Contains(feedback, m => m.StartsWith("Error: Performance tool drop share not found"));
    }
}
