/*
 * Drives an external xperfinfo tool through child processes to trace a test case and turns the
 * output into an XML summary. Initialize opens a trace log, checks or copies the tools into the
 * local folder, opens the results XML writer with an open root element and builds the parser. Each
 * test then runs Start, optional MarkStart/MarkEnd pairs and Stop, which merges the two trace
 * files and dumps a text analysis to PerfResult.txt. LogResult then parses that text and appends a
 * TestCaseResult element. Close ends the root element and the document, so it comes last; status
 * text reaches callers only through the Feedback event.
 */
using System;
using System.IO;
using System.Xml;
using System.Text ;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;


namespace MceHost.Performance
{
    public class XperfInfo : IMcePerformance
    {
        #region Constants and Enums
        /// <summary>
        /// Attribute name and value that LogResultsLocally adds to measurements whose counter is
        /// ELAPSED TIME.
        /// </summary>
        const string _timeUnitPropertyName = "unit";
        const string _timeUnit = "ms";
        /// <summary>
        /// Provider GUID enabled together with DShow in the user trace session that Start opens.
        /// </summary>
        const string _eHomeGuid = "3cbf853e-6b91-401a-9fc7-052db531b219";
        /// <summary>
        /// Every top-level file in this share is copied into the tools folder when copying is on.
        /// </summary>
        const string _PerfToolDropLocation = @"\\perftools.example\Tools\perftools\i386\latest";
        /// <summary>
        /// Only the names listed in _eHomeFiles are copied from this share.
        /// </summary>
        const string _eHomePerfToolsDir = @"\\testshare.example\ehome\testing\WMCTest\Automation\Performance\PerfLib";
        #endregion /* Constants and Enums */

        #region Class Variables
        /// <summary>
        /// Static, so all instances share it; each Initialize replaces it and adds it to
        /// Debug.Listeners, and Close closes it and removes it.
        /// </summary>
        static private System.Diagnostics.TraceListener perfLog;
        private XPerfFeedbackEventHandler m_FeedbackEventhandler;
        /// <summary>
        /// Add and remove are synchronized on the instance; SafeLogMessage and SafeLogError raise
        /// it, and with no subscriber their messages are dropped.
        /// </summary>
        public event XPerfFeedbackEventHandler Feedback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_FeedbackEventhandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_FeedbackEventhandler -= value; }
        }
        public delegate void XPerfFeedbackEventHandler(object sender, XPerfFeedbackEventArgs e);

        /// <summary>
        /// Several of these are used later by path: EventList.xml by the parser, TestCases.xml by
        /// LogResult, pfpurge.exe by PurgeMemory, and eHome.xml in the analysis command of Stop.
        /// </summary>
        private string[] _eHomeFiles = new string[]{
            "eHome.xml",
            "eHomePerf.reg",
            "EventList.xml",
            "TestCases.xml",
            "pfpurge.exe",
            "purge.cmd"
        };
        /// <summary>
        /// Id and name are set by Start and used by LogResult to label XML output and copied result
        /// files.
        /// </summary>
        private int _testCaseId = 0;
        private string _testCaseName = "Unknown";
        /// <summary>
        /// Set by VerifyAndCopyTools to ToolsFolder\results; the results XML and per-test copies go
        /// there.
        /// </summary>
        private string _resultsFolder = "";
        private string _resultsXMLFile = "";
        private string _localPerfDirectory = "";

        /// <summary>
        /// Open from a successful Initialize until Close; the PerfSummaryResults root stays open
        /// while test cases append to it.
        /// </summary>
        private XmlTextWriter _xwriter = null;
        private XperfParser _parser = null;
        #endregion /* Class Variables */

        #region Constructor
        public XperfInfo()
        {
        }
        #endregion /* Constructor */

        #region Public Methods

        public string ResultsXMLFilePath
        {
            get { return _resultsXMLFile; }
        }

        public string Path
        {
            get { return _localPerfDirectory; }
        }

        /// <summary>
        /// Every return path decrements Trace.IndentLevel once to balance the increment at the
        /// start. The timestamp fields are not zero padded, so month 1 day 12 and month 11 day 2
        /// both give "112", and the log and results names depend on the second.
        /// </summary>
        public bool Initialize(bool CopyPerfTools, string ToolsFolder)
        {
            bool bStatus = false;
            DateTime CurDate = DateTime.Now;
            string LogFileName = "_" + CurDate.Year.ToString() + CurDate.Month.ToString() + CurDate.Day.ToString() + "-" + CurDate.Hour.ToString() + CurDate.Minute.ToString() + CurDate.Second.ToString();

            // Relative path, so the Logs folder is created under the current working directory.
            Directory.CreateDirectory(@"Logs");
            perfLog = new System.Diagnostics.TextWriterTraceListener(@"Logs\eHomePerf" + LogFileName + ".log");
            System.Diagnostics.Debug.Listeners.Add(perfLog);
            System.Diagnostics.Trace.IndentLevel++;

            bStatus = false;
            _localPerfDirectory = ToolsFolder;

            // Must run before the results file is named, because it sets _resultsFolder.
            bStatus = VerifyAndCopyTools(CopyPerfTools);
            if (!bStatus)
            {
                System.Diagnostics.Trace.IndentLevel--;
                return false;
            }

            try {
                // Placed in the results folder and named with the same timestamp as the trace log.
                _resultsXMLFile = _resultsFolder + "\\PerfSummaryResults" + LogFileName + ".xml";
                _xwriter = new System.Xml.XmlTextWriter(_resultsXMLFile, System.Text.Encoding.UTF8);
                SafeLogMessage("Performance results will be also written to " + _resultsXMLFile);
            }
            catch (Exception e)
            {
                string sError = string.Format("Performance results file failed to be created to {0}. \nReason: {1}", _resultsFolder, e.Message);
                SafeLogError(sError);
                System.Diagnostics.Trace.IndentLevel--;
                return false;
            }

            // The standalone declaration and the root element are written here; the root is closed
            // only in Close.
            _xwriter.Formatting = System.Xml.Formatting.Indented;
            _xwriter.WriteStartDocument(true);
            _xwriter.WriteStartElement("PerfSummaryResults");

            try {
                // The parser reads EventList.xml from the tools folder, which VerifyAndCopyTools
                // copies from the share when copying is on.
                _parser = new XperfParser(_localPerfDirectory + @"\EventList.xml");
            }
            catch (Exception e)
            {
                SafeLogError("Failed to create performance parser: " + e.Message);
                System.Diagnostics.Trace.IndentLevel--;
                return false ;
            }

            System.Diagnostics.Trace.IndentLevel--;

            return true;
        }

        /// <summary>
        /// The writer is null if Initialize failed before creating it, so the XML is finished only
        /// when it exists; the root element opened in Initialize is closed here.
        /// </summary>
        public void Close()
        {
            if (perfLog != null) {
                perfLog.Close();
                System.Diagnostics.Debug.Listeners.Remove(perfLog);
            }

            if (_xwriter != null) {
                _xwriter.WriteEndElement();
                _xwriter.WriteEndDocument();
                _xwriter.Flush();
                _xwriter.Close();
            }
        }


        public void PurgeMemory()
        {
            System.Diagnostics.Trace.IndentLevel++;

            // FixPath quotes the executable path when it contains a space; RunCmd strips those
            // quotes again before starting it.
            RunCmd(FixPath(_localPerfDirectory + @"\pfpurge.exe"), "-pfscen -slpurge");
            System.Diagnostics.Trace.IndentLevel--;
        }

        /// <summary>
        /// Stores the id and name for LogResult, then opens two sessions: a user session named
        /// eHome writing eHome.etl and a kernel session with base flags writing kernel.etl.
        /// </summary>
        public void Start(int testCaseId, string testCaseName)
        {
            System.Diagnostics.Trace.IndentLevel++;

            _testCaseId = testCaseId;
            _testCaseName = testCaseName;
            SafeLogMessage(string.Format("Starting performance profiling for testcase {0} (ID: {1})", testCaseName, testCaseId));
            string xperfinfo = FixPath( _localPerfDirectory + @"\xperfinfo"); 
            RunCmd(xperfinfo, "-start eHome -on DShow+" + _eHomeGuid + " -f " + FixPath( _localPerfDirectory + @"\eHome.etl"));
            RunCmd(xperfinfo, "-on\tbase -f\t" + FixPath( _localPerfDirectory + @"\kernel.etl"));
            System.Diagnostics.Trace.IndentLevel--;
        }

        /// <summary>
        /// Order matters: both sessions stop, their files merge into PerfResult.etl, and then the
        /// merged trace is analysed with the tool's standard output captured to PerfResult.txt, the
        /// file LogResult parses.
        /// </summary>
        public void Stop()
        {
            System.Diagnostics.Trace.IndentLevel++;
            string xperfinfo = FixPath( _localPerfDirectory + @"\xperfinfo"); 

            SafeLogMessage("Performance is collecting data...");
            RunCmd(xperfinfo, "-stop eHome");
            RunCmd(xperfinfo, "-stop");
            RunCmd(xperfinfo, "-merge " + FixPath( _localPerfDirectory + @"\eHome.etl") + " " + FixPath( _localPerfDirectory + @"\kernel.etl") + " " + FixPath( _localPerfDirectory + @"\PerfResult.etl"));
            RunCmd(xperfinfo, "-i " + FixPath( _localPerfDirectory + @"\PerfResult.etl") + " -eVXml " + FixPath( _localPerfDirectory + @"\eHome.xml"), _localPerfDirectory + @"\PerfResult.txt");
            System.Diagnostics.Trace.IndentLevel--;
        }

        /// <summary>
        /// Description is not passed on; only the mark text reaches the tool.
        /// </summary>
        public void MarkStart(string StartMark, string Description)
        {
            InsertMark(StartMark, false);
        }

        public void MarkEnd(string EndMark)
        {
            InsertMark(EndMark,true);
        }

        /// <summary>
        /// The mark text is trimmed and stripped of double quotes so it stays one quoted argument,
        /// and end marks get an _END suffix: ' Load "A" ' becomes -m "Load A" for a start and -m
        /// "Load A_END" for an end. A null name writes no mark.
        /// </summary>
        private void InsertMark(string markname, bool bEndMark)
        {
            System.Diagnostics.Trace.IndentLevel++;
            if (markname != null)
            {
                RunCmd(FixPath(_localPerfDirectory + @"\xperfinfo"), "-m \"" + markname.Trim().Replace("\"", "") + (bEndMark ? "_END\"" : "\""));
            }
            System.Diagnostics.Trace.IndentLevel--;
        }
        #endregion /* Public Methods */

        #region Private Helper Methods

        /// <summary>
        /// A path already starting with a quote comes back unchanged, and one with a space after
        /// its first character is wrapped in quotes. "C:\Perf Tools\x" becomes "\"C:\Perf
        /// Tools\x\"", while a path whose only space is at index 0 stays unquoted.
        /// </summary>
        private string FixPath(string path)
        {
            if (path.StartsWith("\""))
                return path;

            if (path.IndexOf(" ")>0)
                return "\"" + path + "\"";

            return path;
        }

        /// <summary>
        /// Writes an XML comment whatever the flags are; with both false the message stays empty
        /// and the comment reads "Error: ". A failed test with usable results only gets the
        /// warning, and any case where perf failed gets one error.
        /// </summary>
        private void LogFailResult(bool perfFailed, bool testCaseFailed)
        {
            string errMessage = "";
            if (testCaseFailed && !perfFailed)
            {
                errMessage = "Warning: Test case failed but performance may have some results. If this warning is followed by an error, no results will be generated...";
                SafeLogMessage(errMessage);
            }

            if (testCaseFailed)
            {
                if (perfFailed)
                {
                    errMessage = "Performance failed to process results because the test case failed...";
                    SafeLogError(errMessage);
                }
            }
            if (!testCaseFailed)
            {
                if (perfFailed)
                {
                    errMessage = "Performance failed to process results even though the test case passed...";
                    SafeLogError(errMessage);
                }
            }
            _xwriter.WriteComment(string.Format("Test case: {0}, ID: {1}, Error: {2}", _testCaseName, _testCaseId, errMessage));
            _xwriter.Flush();

        }
        /// <summary>
        /// Requires a successful Initialize, since it uses the parser and the writer. A null parse
        /// result counts as a perf failure and ends here without writing a TestCaseResult; a failed
        /// test with parsed results gets a warning comment and still has its results written.
        /// </summary>
        public void LogResult(bool testCasePassed)
        {
            Hashtable testCaseList = null;
            System.Diagnostics.Trace.IndentLevel++;
            SafeLogMessage("Processing performance results...");
            testCaseList = _parser.Parse(_localPerfDirectory + @"\PerfResult.txt", _localPerfDirectory + @"\TestCases.xml");

            if (testCaseList == null)
            {
                LogFailResult(true, !testCasePassed);
                return;
            }
            else
            {
                if (!testCasePassed)
                {
                    LogFailResult(false, !testCasePassed);
                }
            }

            // Finally, attempt to log results to local disk
            try {
                // Exceptions from copying files or writing XML are reported through Feedback
                // instead of reaching the caller.
                LogResultsLocally(testCaseList);
            } catch (Exception e)
            {
                SafeLogError("Results local logging failed: " + e.Message);
            }

            System.Diagnostics.Trace.IndentLevel--;

        }

        private void SafeLogMessage(string message)
        {
            if (m_FeedbackEventhandler != null)
            {
                m_FeedbackEventhandler(this, new XPerfFeedbackEventArgs(message));
            }
        }

        private void SafeLogError(string message)
        {
            if (m_FeedbackEventhandler != null)
            {
                // Adds an "Error: " prefix and passes true as the second constructor argument to
                // mark the message as an error.
                m_FeedbackEventhandler(this, new XPerfFeedbackEventArgs("Error: " + message, true));
            }
        }


        // Outputs perf data into XML file
        private void LogResultsLocally(Hashtable testCaseList)
        {
            if (testCaseList == null)
                return ;
            System.Diagnostics.Trace.IndentLevel++;

            DateTime CurDate = DateTime.Now;
            // A fresh timestamp in the same unpadded format, so it can differ from the one in the
            // results file name.
            string LogFileName = "_" + CurDate.Year.ToString() + CurDate.Month.ToString() + CurDate.Day.ToString() + "-" + CurDate.Hour.ToString() + CurDate.Minute.ToString() + CurDate.Second.ToString();

            // Save the ETL and analysis text file
            string subName = _testCaseName + "-";
            // Two results for the same test name within the same timestamp overwrite the earlier
            // copies.
            File.Copy(_localPerfDirectory + @"\PerfResult.etl", _resultsFolder + @"\" + subName + LogFileName + ".etl", true);
            // Copies go into the results folder as name-timestamp.etl and .txt, so each test case
            // keeps its own trace and analysis text.
            File.Copy(_localPerfDirectory + @"\PerfResult.txt", _resultsFolder + @"\" + subName + LogFileName + ".txt", true);

            _xwriter.WriteStartElement("TestCaseResult");
            _xwriter.WriteAttributeString("name", "" + _testCaseName);
            _xwriter.WriteAttributeString("Id", "" + _testCaseId);
            _xwriter.WriteAttributeString("timestamp", "" + LogFileName);

            int validResultsCount = 0;
            foreach (TestCase test in testCaseList.Values)
            {
                // The TestCaseMarker element is opened only at the first non-blank measurement, so
                // markers whose measurements are all null or whitespace write nothing.
                bool validData = false;
                foreach (Measurement measurement in test.Measurements)
                {
                    if (measurement.Value != null && measurement.Value.Trim().Length > 0)
                    {
                        if (!validData)
                        {
                            _xwriter.WriteStartElement("TestCaseMarker");
                            _xwriter.WriteAttributeString("name", test.Name);
                            SafeLogMessage(string.Format("Results for '{0}'", test.Name));
                            validData = true;
                        }

                        string displayValue = string.Format("{0}: ", measurement.Name);

                        _xwriter.WriteStartElement("Measurement");
                        _xwriter.WriteAttributeString("name", measurement.Name);
                        _xwriter.WriteAttributeString("perfcountername", measurement.ABPerfCounterName);

                        string sData = "" + measurement.Value;
                        // The comparison trims and ignores case. The integer value is split into
                        // seconds and a three-digit remainder: 12345 gives "12.345" and 7 gives
                        // "0.007". A value that is not an integer throws, and LogResult catches
                        // it.
                        if (measurement.ABPerfCounterName.Trim().ToUpper() == "ELAPSED TIME")
                        {
                            int iVal = int.Parse(measurement.Value);
                            int iSecValue = iVal / 1000 ;
                            int imSectVal = iVal % 1000 ;
                            sData = String.Format("{0}.{1:000}", iSecValue, imSectVal) ;
                            _xwriter.WriteAttributeString(_timeUnitPropertyName, _timeUnit);
                        }

                        _xwriter.WriteString(sData);
                        _xwriter.WriteEndElement();
                        displayValue += string.Format("{0}={1}", measurement.ABPerfCounterName, sData);

                        SafeLogMessage(displayValue);
                    }
                }
                if (validData)
                {
                    _xwriter.WriteEndElement();
                    validResultsCount++;
                }

            }
            // Counts only markers that wrote at least one measurement; with none, a comment goes
            // inside TestCaseResult and an error is raised.
            if (validResultsCount > 0)
            {
                SafeLogMessage("Performance results for this testcase SUCCESSFULLY appended to results XML file\n");
            }
            else
            {
                String sError = "Performance FAILED. No test results written to file. Check TestCases.xml for correct events IDs." ;
                _xwriter.WriteComment( sError );
                SafeLogError(sError);
            }

            // Closes TestCaseResult; the root stays open for further test cases until Close.
            _xwriter.WriteEndElement();
            _xwriter.Flush();
            System.Diagnostics.Trace.IndentLevel--;
        }

        /// <summary>
        /// A missing tools folder forces copying on even when the caller asked not to copy. The
        /// folder and its results subfolder are created before anything is copied. Without copying
        /// it returns true at once; otherwise it needs the drop share, copies its top-level files
        /// and then the named files from the second share.
        /// </summary>
        private bool VerifyAndCopyTools(bool bCopyTools)
        {
            System.Diagnostics.Trace.IndentLevel++;
            if (!Directory.Exists(_localPerfDirectory))
            {
                if (!bCopyTools)
                {
                    SafeLogMessage(string.Format("Warning: Tools not found at {0}. Tools copy is now enabled.", _localPerfDirectory));
                }
                bCopyTools = true;
            }
            
            SafeLogMessage(string.Format("Checking/Creating local performance tools directory '{0}'...", _localPerfDirectory));
            try
            {
                Directory.CreateDirectory(_localPerfDirectory);
            }
            catch (Exception e)
            {
                SafeLogError(string.Format("Unable to create tools directory. {0}", e.Message));
                System.Diagnostics.Trace.IndentLevel--;
                return false;
            }

            _resultsFolder = System.IO.Path.Combine(_localPerfDirectory, "results");
            if (!Directory.Exists(_resultsFolder))
            {
                SafeLogMessage("Creating directory for performance results: " + _resultsFolder);
                Directory.CreateDirectory(_resultsFolder);
            }

            if (!bCopyTools) {
                System.Diagnostics.Trace.IndentLevel--;
                return true;
            }

            // Verify network drops exists!
            SafeLogMessage(String.Format("Verifying performance tools network share '{0}'...", _PerfToolDropLocation));
            if (!Directory.Exists(_PerfToolDropLocation))
            {
                SafeLogError(String.Format("Performance tool drop share not found at '{0}'.",_PerfToolDropLocation));
                System.Diagnostics.Trace.IndentLevel--;
                return false;
            }

            SafeLogMessage(string.Format("Copying performance tools from '{0}' to {1}...", _PerfToolDropLocation, _localPerfDirectory));
            DirectoryInfo di = new DirectoryInfo(_PerfToolDropLocation);
            bool bCopied = true;
            foreach (FileInfo fi in di.GetFiles())
            {
                // A file that fails to copy makes initialization fail once every file was tried.
                bCopied &= CopyFileToPerfDir(fi);
            }


            foreach (string sFile in _eHomeFiles)
            {
                bCopied &= CopyFileToPerfDir(new FileInfo(_eHomePerfToolsDir + "\\" + sFile));
            }

            System.Diagnostics.Trace.IndentLevel--;
            return bCopied;
        }


        /// <summary>
        /// Copies a file to the perf directory, overwriting existing file after removing read-only attribute
        /// </summary>
        bool CopyFileToPerfDir( FileInfo FInfo)
        {
            // The destination keeps the source file name inside the tools folder; attributes are
            // reset to Normal so a read-only copy can be overwritten.
            string sDestFile = _localPerfDirectory + "\\" + FInfo.Name ;
            try {
                if ( File.Exists( sDestFile ) )
                {
                    FileInfo fm = new FileInfo( sDestFile ) ;
                    fm.Attributes = FileAttributes.Normal ;
                }
                SafeLogMessage( string.Format("Copying '{0}'...", FInfo.Name ) );
                FInfo.CopyTo(sDestFile, true);
                return true ;
            }
            catch (Exception e)
            {
                SafeLogError(string.Format("Failed to copy '{0}'. {1}", FInfo.Name, e.Message));
                return false;
            }
        }

        private void RunCmd(string FileName, string Arg)
        {
            // Passes no destination, so the child's standard output is not captured.
            RunCmd(FileName, Arg, null);
        }

        private void RunCmd(string FileName, string Arg, string DestFileName)
        {
            System.Diagnostics.Trace.IndentLevel++;
            Process run_cmd = new Process();
            run_cmd.StartInfo.UseShellExecute = false;
            run_cmd.StartInfo.CreateNoWindow = true;
            // ProcessStartInfo takes the file name unquoted, so quotes added by FixPath are
            // trimmed; backslashes in the name and arguments become the platform separator.
            run_cmd.StartInfo.FileName = FileName.Trim('"').Replace('\\', System.IO.Path.DirectorySeparatorChar);
            run_cmd.StartInfo.Arguments = Arg.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            if (DestFileName != null)
            {
                run_cmd.StartInfo.RedirectStandardOutput = true;
            }
            run_cmd.Start();
            if (DestFileName != null)
            {
                // The output file is overwritten, not appended, on each run.
                StreamWriter sw = new StreamWriter(DestFileName, false);
                string line = "";
                // Output is read to the end before WaitForExit, so the child cannot block on a
                // full output pipe while this thread waits for it.
                while ((line = run_cmd.StandardOutput.ReadLine()) != null)
                {
                    sw.WriteLine(line);
                    sw.Flush();
                }
                sw.Close();
            }
            // Blocks until the tool exits with no timeout; the exit code is not read.
            run_cmd.WaitForExit();
            if (DestFileName != null)
            {
                run_cmd.StandardOutput.Close();
            }
            run_cmd.Close();
            System.Diagnostics.Trace.IndentLevel--;
        }

        #endregion /* Private Helper Methods*/
    }
}
