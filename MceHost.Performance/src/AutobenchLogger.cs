/*
 * Uploads performance results from an XML file into an autobench SQL Server database, and lists
 * the projects stored there. After construction with a build number, project ID, scenario name and
 * connection string, Initialize checks those settings and confirms on a short-lived connection
 * that the project exists. Upload then opens one shared connection. LoadResults walks the XML and
 * resolves each test case, counter and scenario to database IDs, creating test case, scenario and
 * link rows when they are missing. UploadResults then opens a baseline request and writes one
 * result row per test case and counter pair. Progress and errors are reported only through the
 * Feedback event.
 */
using System;
using System.Collections;
using System.Xml;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace MceHost.Performance
{
    public class AutobenchLogger
    {
        /// <summary>
        /// A project row as read by Load; both fields stay as text, with the ID converted from a
        /// smallint column.
        /// </summary>
        public class AutobenchProject
        {
            public string Name = "";
            public string ID = "";

            /// <summary>
            /// Display text such as "Media - 3" for a project named Media with ID 3.
            /// </summary>
            public override string ToString()
            {
                return Name + " - " + this.ID;
            }

            /// <summary>
            /// Lists every project ordered by name on its own connection, independent of the
            /// logger's settings; returns null if the connection cannot be opened or the query
            /// fails, and an empty list if the table has no rows.
            /// </summary>
            public static ArrayList Load(string connectionString)
            {
                SqlConnection conn = null;
                try
                {
                    conn = new SqlConnection(connectionString);
                    conn.Open();
                }
                catch (Exception)
                {
                    // Failures here are silent because this static method has no access to the
                    // Feedback event.
                    return null;
                }
                SqlCommand selectCommand = new SqlCommand();
                selectCommand.Connection = conn;
                selectCommand.CommandText = "Select ProjectID, ProjectName from AB_Projects ORDER By ProjectName";
                SqlDataReader reader = null;
                try
                {
                    reader = selectCommand.ExecuteReader();
                }
                catch (Exception)
                {
                    conn.Close();
                    return null;
                }
                if (reader == null)
                {
                    conn.Close();
                    return null;
                }
                ArrayList projects = new ArrayList();
                AutobenchProject project;
                while (reader.Read())
                {
                    project = new AutobenchProject();
                    // ProjectID is read as a 16-bit integer, so the column must be a smallint or
                    // GetInt16 throws.
                    project.ID = reader.GetInt16(0).ToString();
                    project.Name = reader.GetString(1);
                    projects.Add(project);
                }
                // The reader is closed before the connection so both are released before the list
                // is returned.
                reader.Close();
                reader = null;
                conn.Close();
                conn = null;
                return projects;
            }
        }// autobench project 

        /// <summary>
        /// One test case paired with a single counter value; LoadResults builds one instance per
        /// counter element, so a test case with three counters yields three instances sharing Name
        /// and ID.
        /// </summary>
        public class AutobenchTestCase
        {
            public string Name = "";
            public string ID = "";
            public AutobenchPerfCounter PerfCounter = new AutobenchPerfCounter();
            public AutobenchTestCase()
            {
            }

            /// <summary>
            /// Copies only Name and ID; the new instance keeps the fresh empty PerfCounter from the
            /// field initializer, which LoadResults then replaces.
            /// </summary>
            public AutobenchTestCase(AutobenchTestCase clone)
            {
                Name = clone.Name;
                ID = clone.ID;
            }
        }//autobench test case 

        /// <summary>
        /// Value holds the counter reading as text, after GetAutobenchPerfCounter has scaled it to
        /// thousandths when it parses as a number.
        /// </summary>
        public class AutobenchPerfCounter
        {
            public string ID = "";
            public string Name = "";
            public string Value = "";
            public AutobenchPerfCounter()
            {
            }
        }

        public class AutobenchScenario
        {
            public string ID = "";
            public string Name = "";
            public AutobenchScenario()
            {
            }
        }

        #region Private variables

        /// <summary>
        /// These settings are fixed at construction and used by every query to scope rows to one
        /// project, build and machine.
        /// </summary>
        string _connectionString;
        string _scenarioname;
        string _buildNumber;
        string _projectID;
        string _machineName;
        /// <summary>
        /// Shared connection used by the lookup, association and upload methods; it is only open
        /// between the start and end of Upload and is null otherwise.
        /// </summary>
        SqlConnection _conn = null;

        #endregion

        #region event XPerfFeedbackEventHandler
        //For communication with client
        public delegate void XPerfFeedbackEventHandler(object sender, XPerfFeedbackEventArgs e);
        public event XPerfFeedbackEventHandler Feedback;
        #endregion

        #region constructor
        /// <summary>
        /// Machine name starts unset so MachineName falls back to the local computer name until a
        /// caller assigns one.
        /// </summary>
        public AutobenchLogger(string buildNumber, string projectID,string scenarioname, string connectionString)
        {
            _connectionString = connectionString;
            _buildNumber = buildNumber;
            _scenarioname = scenarioname;
            _projectID = projectID;
            _machineName = null;
        }

        public string MachineName
        {
            get
            {
                // Assigning null restores the fallback to the local computer name.
                if (_machineName == null)
                    return System.Environment.MachineName;
                return _machineName;
            }
            set
            {
                _machineName = value;
            }
        }

        /// <summary>
        /// Raises Feedback only when a handler is attached, so logging without subscribers is a
        /// no-op instead of a null reference.
        /// </summary>
        void SafeLogMessage(string message)
        {
            if (Feedback != null)
                Feedback(this, new XPerfFeedbackEventArgs(message));
        }

        /// <summary>
        /// Same as SafeLogMessage, but the text gets an "Error: " prefix and the event args are
        /// built with the second argument true.
        /// </summary>
        void SafeLogError(string message)
        {
            if (Feedback != null)
                Feedback(this, new XPerfFeedbackEventArgs("Error: " + message, true));
        }

        #endregion

        #region Initialize
        /// <summary>
        /// Initializes the autobenchautomation
        /// </summary>
        /// <returns>Returns true if the automation was successfully initialized. Otherwise, returns false.</returns>
        public bool Initialize()
        {
            // Upload does not call this, so a caller must invoke Initialize first for the settings
            // and project to be checked.
            if (!Verify())
                return false;
            return true;
        }

        /// <summary>
        /// Returns an open connection that the caller must close, or null after reporting two
        /// errors: a generic hint and then the exception text.
        /// </summary>
        SqlConnection OpenDatabaseConnection(string connectionString)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(connectionString);
                conn.Open();
                return conn;

            }
            catch (Exception e)
            {
                SafeLogError("A database connection cannot be established. Make sure you have permissions to access autobench database and try again.");
                SafeLogError(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null without logging when the connection or command text is missing, and logs
        /// with the operation name when execution fails. A returned reader ties up the connection;
        /// unless the connection string enables multiple active result sets, it must be closed
        /// before that connection runs another command.
        /// </summary>
        SqlDataReader ExecuteReader(
            SqlConnection conn,
            string sqlCommand,
            string strOperationName,
            params SqlParameter[] parameters)
        {
            if (conn == null ||
                sqlCommand == null ||
                sqlCommand.Length == 0)
                return null;
            SqlCommand command = new SqlCommand();
            command.Connection = conn;
            command.CommandText = sqlCommand;
            if (parameters != null)
                command.Parameters.AddRange(parameters);
            SqlDataReader reader = null;
            try
            {
                reader = command.ExecuteReader();
            }
            catch (Exception e)
            {
                SafeLogError(strOperationName + " FAILED: " + e.Message);
                return null;
            }
            if (reader == null)
            {
                SafeLogError(strOperationName + " FAILED: No results.");
                return null;
            }
            return reader;
        } /* function: ExecuteReader */

        bool Verify()
        {
            // Errors are accumulated rather than returned at the first one, so every missing
            // setting is reported in a single pass.
            bool foErrors = false;
            if (_buildNumber == null ||
                _buildNumber.Length == 0)
            {
                SafeLogError("You must specify a build number");
                foErrors = true;
            }
            if (_scenarioname == null ||
                _scenarioname.Length == 0)
            {
                SafeLogError("You must specify a scenario name");
                foErrors = true;
            }
            if (_projectID == null ||
                _projectID.Length == 0)
            {
                SafeLogError("You must specify a project ID");
                foErrors = true;
            }
            if (_connectionString == null ||
                _connectionString.Length == 0)
            {
                SafeLogError("You must specify a connection string");
                foErrors = true;
            }
            // MachineName never returns null because of its fallback, so only an explicitly
            // assigned empty string fails here.
            if (MachineName.Length == 0)
            {
                SafeLogError("You must specify a machine name");
                foErrors = true;
            }
            if (foErrors)
                return false;
            
            // Check for autobench servers connections..
            SafeLogMessage("Checking autobench database connection...");
            // Uses a separate connection that is closed before returning; the shared _conn is not
            // touched here.
            SqlConnection conn = OpenDatabaseConnection(_connectionString);
            if (conn == null)
                return false;


            SqlDataReader reader = ExecuteReader(
                conn, "Select ProjectID from AB_Projects WHERE ProjectID=@ProjectID",
                "Check for an existing project id",
                new SqlParameter("@ProjectID", _projectID));

            if (reader == null)
            {
                conn.Close();
                return false;
            }
            // No row means the project ID is not in AB_Projects; uploads would otherwise create
            // scenarios and test cases under an unknown project.
            if (!reader.Read())
            {
                SafeLogError(String.Format(
                "This project ID('{0}') does not exists. Please select an existing project ID.", _projectID));
                reader.Close();
                conn.Close();
                return false;
            }
            reader.Close();
            reader = null;
            conn.Close();
            conn = null;
            SafeLogMessage("Autobench database connection SUCCEEDED");
            return true;
        }

        #endregion

        #region Load XML Data

        /// <summary>
        /// Requires _conn to be open, because every lookup it triggers runs on that connection.
        /// Returns null only when the file cannot be loaded; otherwise returns a possibly empty
        /// list of entries that resolved and were linked successfully.
        /// </summary>
        ArrayList LoadResults(string strResultsFile)
        {
            ArrayList autobenchTestCaseList = new ArrayList();

            SafeLogMessage("Loading and resolving results...");
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // Only malformed XML and a missing file are handled below; any other load
                // exception propagates to the caller.
                xmlDoc.Load(strResultsFile);
            }
            catch (XmlException xmlEx)
            {
                SafeLogError("Failed to load results xml file: " + xmlEx.Message);
                return null;
            }
			catch (System.IO.FileNotFoundException fnfEx)
			{
				SafeLogError(fnfEx.Message);
				return null;
			}


            #region Create AB_TestCase list

            // Expected nesting is PerfSummaryResults, then a case-results level, then test case
            // elements carrying a name attribute, then counter elements carrying a perfcountername
            // attribute with the reading as inner text.
            XmlNodeList listOfPerfSummaryResults = xmlDoc.GetElementsByTagName("PerfSummaryResults");
            foreach (XmlNode perfSummaryResults in listOfPerfSummaryResults)
            {
              foreach (XmlNode perfCaseResult in perfSummaryResults.ChildNodes)
              {
                foreach (XmlNode testCase in perfCaseResult.ChildNodes)
                    {
                    // Non-element children such as whitespace text or comments have no Attributes
                    // collection, so they are skipped here with a warning.
                    if (testCase.Attributes == null)
                    {
                      SafeLogMessage("Warning: No test case results to upload for this testcase...");
                      continue;
                    }

                    // A test case is looked up, or created, once per test case element, and every
                    // counter under it reuses that ID through the copy constructor.
                    AutobenchTestCase abTestCaseBase = GetAutobenchTestCase(testCase.Attributes["name"]);
                    if (abTestCaseBase != null)
                    {
                        foreach (XmlNode perfCounter in testCase.ChildNodes)
                        {
                            // A fresh copy per counter is needed because each list entry carries
                            // its own PerfCounter; reusing one object would make every entry share
                            // the last counter.
                            AutobenchTestCase abTestCase = new AutobenchTestCase(abTestCaseBase);
                            if (perfCounter.Attributes == null ||
                                perfCounter.InnerText == null)
                            {
                                SafeLogMessage("Warning: Invalid perfcounter...");
                                continue;
                            }
                            abTestCase.PerfCounter = GetAutobenchPerfCounter(perfCounter.Attributes["perfcountername"], perfCounter.InnerText);
                            // Short-circuit order matters: the scenario link is only attempted
                            // once the counter is known, and the counter link only after the
                            // scenario link succeeds. Entries failing any step are dropped without
                            // stopping the loop.
                            if (abTestCase.PerfCounter != null &&
                                AssociateScenarioTest(abTestCase) &&
                                AssociateTestCasePerfCounter(abTestCase))
                            {
                                autobenchTestCaseList.Add(abTestCase);
                                SafeLogMessage(String.Format("Successfully loaded TestCase: {0} ({1}), PerfCounter {2} ({3}): {4}",
                                    abTestCase.Name, abTestCase.ID,
                                    abTestCase.PerfCounter.Name, abTestCase.PerfCounter.ID, abTestCase.PerfCounter.Value));
                            }
                        }//for each perfcounter
                    }
		        }//for each testcase
	          }//for each perfcaseresults
	        }//for each perfsummaryreults
            #endregion

            // The document is released before returning; only the resolved list is kept.
            xmlDoc = null;

            return autobenchTestCaseList;

        }

        /// <summary>
        /// Looks up the scenario by name within the project and, when it is absent, creates it with
        /// the next free ID. Returns null on any query failure, and throws if the name is null.
        /// </summary>
        AutobenchScenario GetAutobenchScenario(string strScenarioName)
        {
            if (strScenarioName.Length == 0)
            {
                SafeLogError("Scenario name is empty");
                return null;
            }

            AutobenchScenario scenario = new AutobenchScenario();
            scenario.Name = strScenarioName;

            // Get scenario ID
            string sqlCommand =
                    "Select ScenarioID from AB_Scenarios where ScenarioName = @ScenarioName AND ProjectId = @ProjectID";
            SqlDataReader reader = ExecuteReader(_conn, sqlCommand, "Get scenario id for " + scenario.Name,
                new SqlParameter("@ScenarioName", scenario.Name),
                new SqlParameter("@ProjectID", _projectID));
            if (reader == null)
                return null;
            // An existing scenario is returned at once, and its reader is closed so the shared
            // connection is free for the next command.
            if (reader.Read())
            {
                scenario.ID = reader.GetInt16(0).ToString();
                reader.Close();
                return scenario;
            }

            // Create new
            reader.Close();
            reader = null;

            // IDs are numbered per project: if the project's highest ScenarioID is 7, the new
            // scenario gets 8.
            sqlCommand =
                    "select max(ScenarioID) from AB_Scenarios  WHERE ProjectID = @ProjectID";
            reader = ExecuteReader(_conn, sqlCommand, "Creating scenario (step 0)",
                new SqlParameter("@ProjectID", _projectID));
            if (reader == null)
                return null;
            if (reader.Read())
            {
                // max is NULL while the project has no scenario, so the first one gets ID 1.
                scenario.ID = String.Format("{0}", (reader.IsDBNull(0) ? 0 : reader.GetInt16(0)) + 1);
            }
            else
            {
                // An aggregate query returns a row even on an empty table, so this branch is
                // reached only if the reader yields no row.
                SafeLogError(String.Format("Failed to create new autobench scenario for {0}. No ID could be generated.", scenario.Name));
                return null;
            }

            // The max reader must be closed before the insert runs on the same connection.
            reader.Close();
            SqlCommand insertCommand = new SqlCommand();
            insertCommand.Connection = _conn;
            // The insert lists no column names, so the values must match the table's column order;
            // the fourth column receives an empty string.
            insertCommand.CommandText =
                "Insert AB_Scenarios values(@ProjectID,@ScenarioID,@ScenarioName,'')";
            insertCommand.Parameters.AddWithValue("@ProjectID", _projectID);
            insertCommand.Parameters.AddWithValue("@ScenarioID", scenario.ID);
            insertCommand.Parameters.AddWithValue("@ScenarioName", scenario.Name);
            try
            {
                insertCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                SafeLogError(e.Message);
                return null;
            }
            return scenario;
        }

        /// <summary>
        /// Ensures a link row between the test case and the configured scenario exists, inserting
        /// it if absent. The scenario lookup runs again for every counter entry.
        /// </summary>
        bool AssociateScenarioTest(AutobenchTestCase tc)
        {
            AutobenchScenario scenario = GetAutobenchScenario(_scenarioname);
            if (scenario == null)
            {
                SafeLogError("Failed to get/create scenario " + _scenarioname);
                return false;
            }
            SqlCommand command = new SqlCommand();
            command.Connection = _conn;
            command.CommandText =
                "select ScenarioID from AB_TestCasesinScenario  WHERE TestCaseID = @TestCaseID" +
                " and ProjectId = @ProjectID" +
                " and ScenarioID = @ScenarioID";
            command.Parameters.AddWithValue("@TestCaseID", tc.ID);
            command.Parameters.AddWithValue("@ProjectID", _projectID);
            command.Parameters.AddWithValue("@ScenarioID", scenario.ID);
            // Unlike ExecuteReader above, this call is not wrapped, so a query exception
            // propagates out of LoadResults and Upload.
            SqlDataReader reader = command.ExecuteReader();
            if (reader == null)
            {
                SafeLogError(String.Format(
                    "Failed to associate performance counter '{0}' with test case '{1}'",
                    tc.PerfCounter.Name, tc.Name));
                return false;
            }
            if (reader.Read())
            {
                reader.Close();
                return true;
            }

            reader.Close();

            // The insert reuses the same command and its three parameters, which already hold the
            // project, scenario and test case IDs.
            command.CommandText =
                "Insert AB_TestCasesinScenario values(@ProjectID,@ScenarioID,@TestCaseID,NULL)";
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                SafeLogError(String.Format(
                    "Failed to associate test case '{0}' with scenario '{1}'. Error {2}",
                    tc.Name, scenario.Name, e.Message));
                return false;
            }
            return true;
        }


        //Retrieves the test case record from database, creating it if necessary.
        AutobenchTestCase GetAutobenchTestCase(XmlAttribute TestCaseName)
        {
            // A missing name attribute is only a warning: LoadResults skips that test case and
            // continues.
            if (TestCaseName == null)
            {
                SafeLogMessage("Warning: Attribute name for TestCase is missing.");
                return null;
            }

            AutobenchTestCase abTestCaseRetVal = new AutobenchTestCase();
            abTestCaseRetVal.Name = TestCaseName.Value;

            // Get test case record
            string sqlCommand =
                    "Select TestCaseID from AB_TestCases where TestCaseName = @TestCaseName AND ProjectId = @ProjectID";
            SqlDataReader reader = ExecuteReader(_conn, sqlCommand, "Get testcase id for " + abTestCaseRetVal.Name,
                new SqlParameter("@TestCaseName", abTestCaseRetVal.Name),
                new SqlParameter("@ProjectID", _projectID));
            if (reader == null)
                return null;
            if (reader.Read())
            {
                // Test case IDs are read as 32-bit integers, unlike the 16-bit scenario, project
                // and counter IDs.
                abTestCaseRetVal.ID = reader.GetInt32(0).ToString();
                reader.Close();
                return abTestCaseRetVal;
            }

            reader.Close();
            reader = null;
            // Create new test case
            sqlCommand =
                    "select max(TestCaseId) from AB_TestCases  WHERE ProjectID = @ProjectID";
            // Same per-project numbering as scenarios: with a highest TestCaseId of 41 the new
            // test case gets 42.
            reader = ExecuteReader(_conn, sqlCommand, "Creating test-case (step 0)",
                new SqlParameter("@ProjectID", _projectID));
            if (reader == null)
                return null;
            if (reader.Read())
            {
                // max is NULL while the project has no test case, so the first one gets ID 1.
                abTestCaseRetVal.ID = String.Format("{0}", (reader.IsDBNull(0) ? 0 : reader.GetInt32(0)) + 1);
            }
            else
            {
                SafeLogError(String.Format(
                    "Failed to create new autobench testcase for {0}. No ID could be generated.", abTestCaseRetVal.Name));
                return null;
            }

            reader.Close();
            SqlCommand insertCommand = new SqlCommand();
            insertCommand.Connection = _conn;
            // Positional insert: the fourth column receives an empty string and the fifth NULL.
            insertCommand.CommandText =
                "Insert AB_TestCases values(@ProjectID,@TestCaseID,@TestCaseName,'',NULL)";
            insertCommand.Parameters.AddWithValue("@ProjectID", _projectID);
            insertCommand.Parameters.AddWithValue("@TestCaseID", abTestCaseRetVal.ID);
            insertCommand.Parameters.AddWithValue("@TestCaseName", abTestCaseRetVal.Name);
            try
            {
                insertCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                SafeLogError(e.Message);
                return null;
            }
            return abTestCaseRetVal;
        }
        //Retrieves the perf counter record from database
        AutobenchPerfCounter GetAutobenchPerfCounter(XmlAttribute PerfCounterName, string strPerfCounterValue)
        {
            if (PerfCounterName == null)
            {
                SafeLogMessage("Warning: Attribute name for PerfCounterName is missing.");
                return null;
            }
            if (strPerfCounterValue == null ||
                strPerfCounterValue.Length == 0)
            {
                SafeLogMessage("Warning: PerfCounterValue is missing.");
                return null;
            }

            // The value is stored as a whole number of thousandths, so "1.250" is stored as 1250
            // and "12.5" as 12500.
            decimal perfCounterValue;
            // NumberStyles.Float accepts exponents, so "1.5e2" becomes 150000. Math.Round on a
            // decimal rounds halves to even, so "0.0005" gives 0 and "0.0015" gives 2. A value
            // that fails to parse is kept as its original text.
            if (decimal.TryParse(strPerfCounterValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out perfCounterValue))
                strPerfCounterValue = Math.Round(perfCounterValue * 1000).ToString(System.Globalization.CultureInfo.InvariantCulture);

            AutobenchPerfCounter perfCounterRetVal = new AutobenchPerfCounter();
            perfCounterRetVal.Name = PerfCounterName.Value;
            perfCounterRetVal.Value = strPerfCounterValue;

            // get perfcounter record from the database
            string sqlCommand =
                    "Select PerfCounterID from AB_PerfCounters where PerfCounterName = @PerfCounterName AND ProjectId = @ProjectID";
            SqlDataReader reader = ExecuteReader(_conn, sqlCommand, "Get perfcounter id for "+perfCounterRetVal.Name,
                new SqlParameter("@PerfCounterName", perfCounterRetVal.Name),
                new SqlParameter("@ProjectID", _projectID));
            if (reader == null)
                return null;
            if (reader.Read())
            {
                // Counter IDs are read as 16-bit integers; the stored value is the scaled text set
                // above, not anything from the database.
                perfCounterRetVal.ID = reader.GetInt16(0).ToString();
                reader.Close();
                return perfCounterRetVal;
            }
            reader.Close();
            SafeLogError(String.Format(
                "There is no perfcounter '{0}' associated with this projectID {1}", perfCounterRetVal.Name, _projectID));
            return null;
        }

        #endregion

        #region Upload results
        // Upload results from xml file into Autobench DB

        // This function will create new AB_RequestQueue record if necessary
        // and log results in AB_BaselineResults table
        public bool Upload(string strResultsFile)
        {
            if (strResultsFile == null)
                return false;

            // _conn must be open before LoadResults, because its lookups and inserts all use the
            // shared connection.
            _conn = OpenDatabaseConnection(_connectionString);
            if (_conn == null)
                return false;

            SafeLogMessage("Autobench is uploading results from file " + strResultsFile);
            ArrayList testCases = LoadResults(strResultsFile);
            if (testCases == null)
            {
                _conn.Close();
                _conn = null;
                return false;
            }
            if (!UploadResults(testCases))
            {
                _conn.Close();
                _conn = null;
                return false;
            }

            SafeLogMessage("Upload finished.");
            _conn.Close();
            _conn = null;
            return true;
        }

        /// <summary>
        /// Checks by counter name, through a join with AB_PerfCounters, whether the counter is
        /// already linked to the test case, and inserts the link otherwise. As with the scenario
        /// link, the query call is not wrapped and its exceptions propagate.
        /// </summary>
        bool AssociateTestCasePerfCounter(AutobenchTestCase tc)
        {
            SqlCommand command = new SqlCommand();
            command.Connection = _conn;
            command.CommandText =
                "select A.PerfCounterID from AB_PerfCountersInTestCase as A join AB_PerfCounters as B on A.PerfCounterID = B.PerfCounterID where A.TestCaseID = @TestCaseID" +
                " and A.ProjectId = @ProjectID" +
                " and B.PerfCounterName = @PerfCounterName";
            command.Parameters.AddWithValue("@TestCaseID", tc.ID);
            command.Parameters.AddWithValue("@ProjectID", _projectID);
            command.Parameters.AddWithValue("@PerfCounterName", tc.PerfCounter.Name);
            SqlDataReader reader = command.ExecuteReader();
            if (reader == null)
            {
                SafeLogError(String.Format(
                    "Failed to associate performance counter '{0}' with test case '{1}'",
                    tc.PerfCounter.Name, tc.Name));
                return false;
            }
            if (reader.Read())
            {
                reader.Close();
                return true;
            }
            reader.Close();
            // The positional insert supplies fixed values for the last three columns.
            command.CommandText =
                "insert AB_PerfCountersInTestCase values(@ProjectID,@TestCaseID,@PerfCounterID,1,NULL,0.09)";
            // Only the insert needs the counter ID, so this fourth parameter is added after the
            // select; the earlier three parameters are reused.
            command.Parameters.AddWithValue("@PerfCounterID", tc.PerfCounter.ID);
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                SafeLogError(String.Format(
                    "Failed to associate performance counter '{0}' with test case '{1}'. Error {2}",
                    tc.PerfCounter.Name, tc.Name, e.Message));
                return false;
            }
            return true;
        }

        //Uploading testcase results into Autobench DB.
        bool UploadResults(ArrayList TestCaseList)
        {
            // An empty list counts as a failure, so Upload returns false when no entry resolved.
            if (TestCaseList.Count == 0)
            {
                SafeLogMessage("Warning: There are no results to update.");
                return false;
            }

            SafeLogMessage("Now... uploading test cases to autobench...");
            int requestID = -1;

            // Get new autobench request ID
            SqlCommand cmdDB = new SqlCommand();
            cmdDB.Connection = _conn;
            // Any open request for this project and machine is removed through a stored procedure
            // before a new one is created.
            cmdDB.CommandText = "Exec MCE_DeleteOpenedRequestQueue @ProjectID, @MachineName";
            cmdDB.Parameters.AddWithValue("@ProjectID", _projectID);
            cmdDB.Parameters.AddWithValue("@MachineName", MachineName);
            try
            {
                cmdDB.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                SafeLogError("Failed to delete an old baseline request. Exception: " + ex.Message);
                return false;
            }

            // The command keeps the @ProjectID and @MachineName parameters from the previous call,
            // and only the build number is added.
            cmdDB.CommandText = "Exec MCE_CreateBaselineRequest @ProjectID, @BuildNumber, @MachineName";
            cmdDB.Parameters.AddWithValue("@BuildNumber", _buildNumber);

            SqlDataReader sqlReader = null;
            try
            {
                sqlReader = cmdDB.ExecuteReader();

            }
            catch (SqlException ex)
            {
                SafeLogError("Failed to create baseline request. Exception: " + ex.Message);
                return false;
            }
            // NextResult is called before the first Read, so the first result set is skipped. The
            // ID is column 2 of the first row in the first later result set that has a row and
            // more than two columns.
            while (sqlReader.NextResult())
            {
                if (sqlReader.Read() &&
                    sqlReader.FieldCount > 2)
                {
                    requestID = sqlReader.GetInt32(2);
                    break;
                }
            }
            sqlReader.Close();

            // -1 is the sentinel left when no result set supplied an ID.
            if (requestID == -1)
            {
                SafeLogError("Failed to create a RequestID. Upload failed.");
                return false;
            }

            foreach (AutobenchTestCase testCase in TestCaseList)
            {
                try
                {
                    // Parameters are cleared for each entry because the same command carried the
                    // request-creation parameters and the previous entry's parameters.
                    cmdDB.Parameters.Clear();
                    cmdDB.Parameters.AddWithValue("@RequestQueueID", requestID);
                    cmdDB.Parameters.AddWithValue("@TestCaseID", testCase.ID);
                    cmdDB.Parameters.AddWithValue("@PerfCounterID", testCase.PerfCounter.ID);
                    cmdDB.CommandText = "select Count(*) from AB_BaselineResults where RequestQueueID = @RequestQueueID" +
                    " and TestcaseID = @TestCaseID" +
                    " and PerfCounterID = @PerfCounterID";

                    // Iteration numbers count up per request, test case and counter: if the list
                    // holds the same pair twice, the rows get iterations 1 and 2. COUNT(*) returns
                    // an int, so the unboxing cast holds.
                    int iteration = (int)cmdDB.ExecuteScalar()+1;

                    cmdDB.Parameters.AddWithValue("@Iteration", iteration);
                    cmdDB.Parameters.AddWithValue("@Value", testCase.PerfCounter.Value);
                    cmdDB.CommandText = "insert AB_BaselineResults values ( " + 
                        "@RequestQueueID," + 
                        "@TestCaseID," + 
                        "@PerfCounterID,@Iteration,@Value,0)";
                    // The insert runs with the three key parameters plus the iteration and the
                    // scaled value; the last column is always 0.
                    cmdDB.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // A failed entry is reported and skipped, and the loop continues; per-entry
                    // failures do not make UploadResults return false.
                    SafeLogError(String.Format("Failed to upload test case '{0}' results", testCase.Name));
                    SafeLogError(ex.Message);
                }
            }
            try
            {
                cmdDB.Parameters.Clear();
                cmdDB.Parameters.AddWithValue("@MachineName", MachineName);
                // Marks the machine's current request with status 0 through a stored procedure; if
                // this step fails, the upload is reported as failed even though the result rows
                // are already written.
                cmdDB.CommandText =
                    "Exec AB_SetCurrentStatus @MachineName=@MachineName, @RequestStatusID=0";
                cmdDB.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                SafeLogError(String.Format(
                    "Failed to finalize autobench requestid '{0}'. Error: {1}",
                    requestID,e.Message));
                return false;
            }

            return true;
        }

        #endregion
    }
}
