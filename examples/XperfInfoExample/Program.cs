using System;
using MceHost.Performance;

// Profiles one test case the way a caller of IMcePerformance does, then uploads the results file
// to the Autobench database when one is given.
// Usage: XperfInfoExample <toolsFolder> <testCaseName> [<connectionString> <projectID> <buildNumber> <scenarioName>]
public static class XperfInfoExample
{
    static void Print(object sender, XPerfFeedbackEventArgs e)
    {
        Console.WriteLine(e.Message);
    }

    public static int Main(string[] args)
    {
        XperfInfo perf = new XperfInfo();
        perf.Feedback += Print;
        if (!perf.Initialize(false, args[0]))
        {
            return 1;
        }
        perf.Start(1, args[1]);
        perf.MarkStart(args[1], "");
        Console.WriteLine("Run the scenario now, then press Enter.");
        Console.ReadLine();
        perf.MarkEnd(args[1]);
        perf.Stop();
        perf.LogResult(true);
        perf.Close();
        Console.WriteLine("Results: " + perf.ResultsXMLFilePath);
        if (args.Length < 6)
        {
            return 0;
        }

        AutobenchLogger logger = new AutobenchLogger(args[4], args[3], args[5], args[2]);
        logger.Feedback += Print;
        return logger.Initialize() && logger.Upload(perf.ResultsXMLFilePath) ? 0 : 1;
    }
}
