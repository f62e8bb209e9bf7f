/*
 * Tests AutobenchLogger against a new SQLite database file that each test builds for itself. The
 * constructor creates the tables and seeds a project, its counters, a scenario and a test case.
 * Logger builds a logger whose Feedback messages collect in a shared list. Result and Results
 * write a perf summary XML file for Upload to read. Sql then reads the tables back as flat text,
 * so each assertion compares one string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MceHost.Performance;
using Mono.Data.Sqlite;
using Xunit;

public class AutobenchLoggerTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets a database file under a fresh
    /// GUID and never sees another test's rows.
    /// </summary>
    readonly string connectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
    /// <summary>
    /// Holds the Message of every Feedback event, in the order raised, from each logger made by
    /// Logger.
    /// </summary>
    readonly List<string> feedback = new List<string>();

    public AutobenchLoggerTests()
    {
        // Opening creates the tables; then a project with its counters, a scenario and a test case.
        AutobenchLogger.AutobenchProject.Load(connectionString);
        // Projects go in as 2 then 1 so the listing test can check name order. Project 1 gets
        // counters 1 'Elapsed Time' and 2 'CPUUsage'. Scenario 4 and test case 9 are seeded so
        // that new ones get the next IDs, 5 and 10.
        Sql("insert into AB_Projects values (2, 'Zune'), (1, 'eHome');" +
            "insert into AB_PerfCounters values (1, 1, 'Elapsed Time'), (1, 2, 'CPUUsage');" +
            "insert into AB_Scenarios values (1, 4, 'Smoke', '');" +
            "insert into AB_TestCases values (1, 9, 'PLAYVIDEO', '', NULL);");
    }

    string Sql(string sql)
    {
        using (SqliteConnection conn = new SqliteConnection(connectionString))
        {
            conn.Open();
            List<string> rows = new List<string>();
            using (SqliteDataReader reader = new SqliteCommand(sql, conn).ExecuteReader())
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    // Columns of a row are joined with "," and rows with ";". A statement that
                    // returns no rows yields "", which the failure test relies on.
                    rows.Add(string.Join(",", Array.ConvertAll(row, v => v.ToString())));
                }
            return string.Join(";", rows);
        }
    }

    AutobenchLogger Logger(string scenario, string project = "1", string build = "1234.0", string conn = null)
    {
        // `??` replaces only null, so an explicit "" reaches the logger as an empty connection
        // string, which the Initialize test uses.
        AutobenchLogger logger = new AutobenchLogger(build, project, scenario, conn ?? connectionString);
        logger.MachineName = "lab1";
        logger.Feedback += (s, e) => feedback.Add(e.Message);
        return logger;
    }

    static string Results(params string[] testCaseResults)
    {
        string file = Path.GetTempFileName();
        // With no fragments this writes an empty root element, which Upload must reject.
        File.WriteAllText(file, "<PerfSummaryResults>" + string.Concat(testCaseResults) + "</PerfSummaryResults>");
        return file;
    }

    static string Result(string testCase, string elapsed, string cpu)
    {
        // Each result has one marker named by testCase and two measurements. The first is 'Elapsed
        // Time' with the given text. The second is a fixed 40.000 under the counter named by cpu.
        return "<TestCaseResult name='x' Id='1'><TestCaseMarker name='" + testCase + "'>" +
            "<Measurement name='Startup' perfcountername='Elapsed Time' unit='ms'>" + elapsed + "</Measurement>" +
            "<Measurement name='Busy' perfcountername='" + cpu + "'>40.000</Measurement>" +
            "</TestCaseMarker></TestCaseResult>";
    }

    [Fact]
    public void ProjectsAreListedByName()
    {
        ArrayList projects = AutobenchLogger.AutobenchProject.Load(connectionString);
        // Each project prints as "Name - ID" and comes back in name order, not insert order.
        Assert.Equal(new[] { "eHome - 1", "Zune - 2" }, Array.ConvertAll(projects.ToArray(), p => p.ToString()));
        // An unreachable database path gives null instead of an exception.
        Assert.Null(AutobenchLogger.AutobenchProject.Load("Data Source=/no/such/folder/x.db"));
    }

    [Fact]
    public void InitializeReportsWhatIsMissingAndChecksTheProject()
    {
        // When every argument is empty, all four errors are reported in this order and Initialize
        // returns false.
        Assert.False(Logger("", "", "", "").Initialize());
        Assert.Equal(new[] { "Error: You must specify a build number", "Error: You must specify a scenario name",
            "Error: You must specify a project ID", "Error: You must specify a connection string" }, feedback);
        feedback.Clear();
        Assert.False(Logger("Smoke", "3").Initialize());
        Assert.Contains("Error: This project ID('3') does not exists. Please select an existing project ID.", feedback);
        Assert.True(Logger("Smoke").Initialize());
        Assert.Equal("Autobench database connection SUCCEEDED", feedback[feedback.Count - 1]);
    }

    [Fact]
    public void UploadStoresEachMeasurementUnderANewRequest()
    {
        // Two PLAYVIDEO results become iterations 1 and 2. STOPVIDEO names 'Memory', which is not
        // a counter of project 1, yet Upload still returns true.
        Assert.True(Logger("Nightly").Upload(Results(Result("PLAYVIDEO", "1.250", "CPUUsage"), Result("PLAYVIDEO", "1.300", "CPUUsage"), Result("STOPVIDEO", "0.500", "Memory"))));

        // 'Nightly' is a new scenario and takes 5, the next ID after the seeded 4. STOPVIDEO
        // likewise takes 10.
        Assert.Equal("4,Smoke;5,Nightly", Sql("select ScenarioID, ScenarioName from AB_Scenarios order by ScenarioID"));
        Assert.Equal("9,PLAYVIDEO;10,STOPVIDEO", Sql("select TestCaseID, TestCaseName from AB_TestCases order by TestCaseID"));
        Assert.Equal("5,9;5,10", Sql("select ScenarioID, TestCaseID from AB_TestCasesinScenario order by TestCaseID"));
        Assert.Equal("9,1;9,2;10,1", Sql("select TestCaseID, PerfCounterID from AB_PerfCountersInTestCase order by TestCaseID, PerfCounterID"));
        Assert.Equal("1,1234.0,lab1,0", Sql("select ProjectID, BuildNumber, MachineName, RequestStatusID from AB_RequestQueue"));
        // Values are stored times 1000: "1.250" becomes 1250 and 40.000 becomes 40000. STOPVIDEO
        // keeps only its Elapsed Time row (10,1,1,500) because its second counter was rejected.
        Assert.Equal("9,1,1,1250;9,1,2,1300;9,2,1,40000;9,2,2,40000;10,1,1,500",
            Sql("select TestCaseID, PerfCounterID, Iteration, Value from AB_BaselineResults order by TestCaseID, PerfCounterID, Iteration"));
        Assert.Contains("Error: There is no perfcounter 'Memory' associated with this projectID 1", feedback);

        // A second upload for the same machine replaces the open request's results; the set one stays.
        Sql("update AB_RequestQueue set RequestStatusID = null");
        Assert.True(Logger("Nightly").Upload(Results(Result("PLAYVIDEO", "2.5", "CPUUsage"))));
        // The query has no filter, so only request 2's rows remain: 2.5 becomes 2500, plus 40000
        // for CPUUsage.
        Assert.Equal("2,2500;2,40000", Sql("select RequestQueueID, Value from AB_BaselineResults"));

        // A project with no scenario and no test case yet gets the first of each.
        Sql("insert into AB_PerfCounters values (2, 1, 'Elapsed Time')");
        Assert.True(Logger("Nightly", "2").Upload(Results(Result("PLAYVIDEO", "0.125", "CPUUsage"))));
        Assert.Equal("1,Nightly", Sql("select ScenarioID, ScenarioName from AB_Scenarios where ProjectID = 2"));
        Assert.Equal("1,PLAYVIDEO", Sql("select TestCaseID, TestCaseName from AB_TestCases where ProjectID = 2"));
        Assert.Equal("3,125", Sql("select RequestQueueID, Value from AB_BaselineResults where RequestQueueID = 3"));
    }

    [Fact]
    public void UploadFailsOnAMissingOrMalformedFile()
    {
        Assert.False(Logger("Nightly").Upload(Path.Combine(Path.GetTempPath(), "missing.xml")));
        string broken = Path.GetTempFileName();
        // The root element is never closed, so the XML cannot be parsed.
        File.WriteAllText(broken, "<PerfSummaryResults>");
        Assert.False(Logger("Nightly").Upload(broken));
        Assert.Contains(feedback, m => m.StartsWith("Error: Failed to load results xml file"));
        Assert.False(Logger("Nightly").Upload(Results()));
        // None of the three failed uploads leaves a row in the request queue.
        Assert.Equal("", Sql("select * from AB_RequestQueue"));
    }
}
