/*
 * Reads two XML maps and then a comma-separated Xperf text log to compute a performance value for
 * each test case. The constructors load the event map into eventList, which records the column and
 * type of every data field of each event. The test case map goes into testCaseList, where each
 * measurement holds its own clones of those events with match values filled in. Parse skips the
 * log header and waits for a test case's start mark. It then feeds each following line to that
 * test case's measurements until its end mark, and finally Process turns the recorded events and
 * counters into each Measurement.Value string.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Diagnostics;

namespace MceHost.Performance
{
    /// <summary>
    /// This class parses a Xperf log file to obtain a collection of TestCases
    /// with their Measurement elements. The Measurement indicates the measurement
    /// method in the trace log (currently Events Time Difference and Event Frequency).
    /// 
    /// We assume that we encounter each TestCases in the format TestCase_Start,
    /// TestCase_End with their associated measurements Mark events.
    /// 
    /// <![CDATA[
    /// e.g.  MyTestCase_Start:Start Beacon Manager
    ///       
    ///       MMStart_Mark,66048,
    ///       Explorer_Mark, MMEnd_Mark, 67886, FirstSite_Mark
    ///       BMStart_Mark, 110700,
    ///       BMEnd_Mark, 275825,
    ///       
    ///       MyTestCase_End:End Beacon Manager Test
    /// ]]>
    /// 
    /// The test cases are in the TestCaseMap.xml file and the Events of Interest 
    /// arein the EventMap.xml file.
    /// </summary>
    public class XperfParser
    {
        /// <summary>
        /// Keyed by upper-cased TestCase name. It stays null until a test case list is parsed,
        /// which the single-argument constructor never does.
        /// </summary>
        private Hashtable testCaseList;
        /// <summary>
        /// Template events keyed by upper-cased event name. It is filled once by the constructor
        /// and reused by every later Parse call.
        /// </summary>
        private Hashtable eventList;

        /// <summary>
        /// Constructor initializes the EventList hashtable
        /// </summary>
        /// <param name="EventListFile">XML file path to Event list.</param>
        public XperfParser(string EventListFile)
        {
            // Raised on entry and lowered before each return, so trace output written during the
            // call is indented one level deeper.
            Trace.IndentLevel++;

            this.eventList = new Hashtable();
            // Only the event map is loaded here, and testCaseList stays null until the public
            // Parse supplies a test case list.
            ParseEventList(EventListFile);

            Trace.IndentLevel--;
        }
        
        /// <summary>
        /// Constructor initializes the EventList and TestCaseList hashtables
        /// </summary>
        /// <param name="EventListFile">XML file path to Event list.</param>
        /// <param name="TestCaseListFile">XML file path to TestCase list.</param>
        public XperfParser(string EventListFile, string TestCaseListFile)
        {
            Trace.IndentLevel++;

            this.eventList		= new Hashtable();
            // The event map has to be loaded before the test case list, because every Event
            // element in the test case list is looked up and cloned from eventList.
            ParseEventList(EventListFile);

            this.testCaseList	= new Hashtable();
            ParseTestCaseList(TestCaseListFile);
            
            Trace.IndentLevel--;
        }
        
        /// <summary>
        /// Parse LogFile for encountered TestCases that are defined in the
        /// main TestCase list. The function parses each Xperf Log line and searches
        /// for TestCase Mark Start event. Once found the line is matched with each
        /// Measurement Event of the TestCase to determine the Event of Interest.
        /// The TestCase Mark End effectively terminates the parsing for a
        /// single test case. The Mark Start, Mark End, Event of Interest data
        /// are used in the Process method to calculate the value of the Measurement.
        /// </summary>
        /// <param name="XperfLogFile">Input: Xperf Log file to parse.</param>
        /// <returns>O: Collection of timing data of each encountered TestCase.</returns>
        private Hashtable Parse(string XperfLogFile)
        {
            Trace.IndentLevel++;

            // A null table means no test case list was ever loaded, so this is reported as an
            // invalid state rather than as an empty result.
            if(testCaseList == null)
            {
                throw new InvalidOperationException("No TestCaseList has been parsed.");
            }

            // With no test cases there is nothing to search for, so the log file is not opened.
            // The indent is lowered here because this return skips the decrement at the end.
            if(this.testCaseList.Count == 0)
            {
                Trace.IndentLevel--;
                return testCaseList;
            }
            FileInfo xperfLogFileInfo = new FileInfo(XperfLogFile);
            StreamReader xperfLogReader	= xperfLogFileInfo.OpenText();     
     
            //Parse headers
            SkipHeaders(xperfLogReader);

            // The loop alternates between two states. With no current test case, each line is
            // checked for a start mark; otherwise the line goes to the current test case until its
            // end mark sets IsParseCompleted. The start mark line itself is consumed by
            // ParseForTestCase and never reaches the measurements.
            string logLine = null;
            TestCase curTestCase = null;
            while((logLine = xperfLogReader.ReadLine()) != null)
            {
                if(curTestCase != null)
                {
                    ParseLogLine(curTestCase, logLine);
                    if(curTestCase.IsParseCompleted)
                    {
                        // After a test case ends, scanning returns to looking for start marks.
                        // Reading stops early only once every listed test case has seen its end
                        // mark, so one test case whose end mark never appears keeps the loop
                        // running to end of file.
                        curTestCase = null;
                        if(IsParseCompleted(testCaseList))
                            break;
                    }
                }
                else
                {
                    // Returns null for any line that is not the start mark of a listed test case,
                    // so such lines are skipped.
                    curTestCase = ParseForTestCase(logLine);
                }
            }

            xperfLogReader.Close();

            if(logLine == null)
            {
                IsParseCompleted(testCaseList);
            }

            // loop through and calculate values of all Perf measurements
            foreach(TestCase tc in this.testCaseList.Values)
            {
                // Process runs for every listed test case, including ones never seen in the log.
                // Their measurements keep no parsed events and zero counters, so their Value stays
                // null.
                Process(tc);
            }
            Trace.IndentLevel--;
            return testCaseList;
        }
        
        /// <summary>
        /// Parse LogFile for encountered TestCases that are defined in the
        /// TestCaseList file. The function parses each Xperf Log line and searches
        /// for TestCase Mark Start event. Once found the line is matched with each
        /// Measurement Event of the TestCase to determine the Event of Interest.
        /// The TestCase Mark End effectively terminates the parsing for a
        /// single test case. The Mark Start, Mark End, Event of Interest data
        /// are used in the Process method to calculate the value of the Measurement.
        /// </summary>
        /// <param name="XperfLogFile">Input: Xperf Log file to parse.</param>
        /// <param name="TestCaseListFile">Input: XML file that defines test cases.</param>
        /// <returns>O: Collection of timing data of each encountered TestCase.</returns>
        public Hashtable Parse(string XperfLogFile, string TestCaseListFile)
        {
            Trace.IndentLevel++;

            // A fresh table replaces the result of any earlier call or of the two-argument
            // constructor. Tables returned earlier keep their own TestCase objects and are not
            // changed by this parse.
            this.testCaseList = new Hashtable();
            ParseTestCaseList(TestCaseListFile);
            // The private overload returns the same table assigned above, so its return value is
            // not needed here.
            Parse(XperfLogFile);

            Trace.IndentLevel--;
            return testCaseList;
        }

        /// <summary>
        /// Parses an XML list of all the Events that we are interested in.
        /// </summary>
        /// <param name="EventListFile"></param>
        private void ParseEventList(string EventListFile)
        {
            Trace.IndentLevel++;
            XmlTextReader reader		= new System.Xml.XmlTextReader(EventListFile);
            reader.WhitespaceHandling	= WhitespaceHandling.Significant;
            // With a null resolver the reader does not fetch external entities or DTDs named in
            // the map file, and only significant whitespace is reported.
            reader.XmlResolver			= null;

            // These hold the Event and Data being built. Only start tags are handled below, never
            // end tags, so each object is committed when a later Event or Data element starts or
            // when the file ends.
            ETWEvent	newEtwEvent		= null;
            ETWEventData newEtwEventData = null;
			
            while (reader.Read()) 
            {
                switch (reader.NodeType) 
                {
                    case XmlNodeType.Element:                        
                        // Element names are compared upper-cased, so tag names in the map are
                        // case-insensitive, and any element not listed here throws.
                        switch(reader.Name.ToUpper())
                        {
                            case "EVENTLIST":
                                break;

                            case "EVENT":
                                // A new Event closes the previous one: its pending Data is
                                // committed first, and then the event is validated and added.
                                // Hashtable.Add throws on a duplicate key, so two Events, or two
                                // Data of one event, with the same upper-cased name stop the load.
                                if(newEtwEvent != null)
                                {
                                    if(newEtwEventData != null)
                                    {
                                        VerifyParsedObject(newEtwEventData);
                                        newEtwEvent.Data.Add(newEtwEventData.Name, newEtwEventData);
                                        newEtwEventData = null;
                                    }

                                    VerifyParsedObject(newEtwEvent);
                                    this.eventList.Add(newEtwEvent.Name, newEtwEvent);
                                }

                                newEtwEvent = new ETWEvent();
                                // Names are stored upper-cased so they match the upper-cased names
                                // read from the test case map and the log's event type field. A
                                // missing Name attribute makes GetAttribute return null, and
                                // ToUpper then throws.
                                newEtwEvent.Name = reader.GetAttribute("Name").ToUpper();
                                break;

                            case "DATA":
                                if(newEtwEvent == null)
                                {
                                    throw new Exception("Data found with no Event to associate.");
                                }

                                // A new Data element commits the previous Data of the same event;
                                // the variable is then overwritten rather than cleared.
                                if(newEtwEventData != null)
                                {
                                    VerifyParsedObject(newEtwEventData);
                                    newEtwEvent.Data.Add(newEtwEventData.Name, newEtwEventData);
                                }

                                newEtwEventData = new ETWEventData();
                                newEtwEventData.Name = reader.GetAttribute("Name").ToUpper();
                                break;

                            case "COLUMN":
                                if(newEtwEventData == null)
                                {
                                    throw new Exception("Column found with no Data to associate.");
                                }
                                // The text is read by advancing the reader one node, so the number
                                // must be the first node inside the Column element. The value is a
                                // zero-based index into the comma-split log line, where index 0
                                // holds the event type.
                                if(reader.Read() && reader.NodeType == XmlNodeType.Text)
                                {
                                    newEtwEventData.Column = System.UInt32.Parse(reader.Value);
                                }
                                else
                                {
                                    throw new Exception("Column value not found.");
                                }
                                break;

                            case "TYPE":
                                if(newEtwEventData == null)
                                {
                                    throw new Exception("Type found with no Data to associate.");
                                }
                                if(reader.Read() && reader.NodeType == XmlNodeType.Text)
                                {
                                    // Type names match case-insensitively and select the CLR type
                                    // whose static Parse(string) later converts log text. OBJECT
                                    // and STRING map to types with no such Parse, so ParseForEvent
                                    // keeps their log text as a string.
                                    switch(reader.Value.ToUpper())
                                    {
                                        case "BYTE":            newEtwEventData.SetDataType(typeof(Byte));   break;
                                        case "SBYTE":           newEtwEventData.SetDataType(typeof(SByte));  break;
                                        case "INT16":           newEtwEventData.SetDataType(typeof(Int16));  break;
                                        case "INT32":           newEtwEventData.SetDataType(typeof(Int32));  break;
                                        case "INT64":           newEtwEventData.SetDataType(typeof(Int64));  break;
                                        case "UINT16":          newEtwEventData.SetDataType(typeof(UInt16)); break;
                                        case "UINT32":          newEtwEventData.SetDataType(typeof(UInt32)); break;
                                        case "UINT64":          newEtwEventData.SetDataType(typeof(UInt64)); break;
                                        case "SINGLE":          newEtwEventData.SetDataType(typeof(Single)); break;
                                        case "DOUBLE":          newEtwEventData.SetDataType(typeof(Double)); break;
                                        case "OBJECT":          newEtwEventData.SetDataType(typeof(Object)); break;
                                        case "CHAR":            newEtwEventData.SetDataType(typeof(Char));   break; 
                                        case "STRING":          newEtwEventData.SetDataType(typeof(String)); break;
                                        case "DECIMAL":         newEtwEventData.SetDataType(typeof(Decimal));break; 
                                        case "BOOLEAN":         newEtwEventData.SetDataType(typeof(Boolean));break;
                                        default:                throw new Exception("Unrecogized type: "+reader.Value);
                                    }                                    
                                }
                                else
                                {
                                    throw new Exception("Column value not found.");
                                }
                                break;

                            default:
                                throw new Exception("Unknown element name: "+reader.Name);
                        }
                        break;
                }
            }
            reader.Close();

            // The last Event and its last Data have no following element to commit them, so they
            // are committed here once the reader reaches the end.
            if(newEtwEvent != null)
            {
                if(newEtwEventData != null)
                {
                    VerifyParsedObject(newEtwEventData);
                    newEtwEvent.Data.Add(newEtwEventData.Name, newEtwEventData);
                    newEtwEventData = null;
                }

                VerifyParsedObject(newEtwEvent);
                this.eventList.Add(newEtwEvent.Name, newEtwEvent);
            }
            Trace.IndentLevel--;
        }

        /// <summary>
        /// Parses an XML list of all the TestCases that we are interested in.
        /// </summary>
        /// <param name="TestCaseListFile"></param>
        private void ParseTestCaseList(string TestCaseListFile)
        {
            Trace.IndentLevel++;
            XmlTextReader	reader  = new System.Xml.XmlTextReader(TestCaseListFile);
            reader.WhitespaceHandling = WhitespaceHandling.Significant;
            // Same reader setup as the event map: external resources are not resolved, and only
            // significant whitespace is reported.
            reader.XmlResolver = null;

            // The pending TestCase, Measurement and Event are committed innermost first whenever a
            // new element of the same or an outer level starts. The two flags record whether Data
            // elements currently belong to a MatchConditions or a Values section of the pending
            // Event, and at most one of them is true at a time.
            TestCase		newTestCase = null;
            Measurement		newMeasurement = null;
            ETWEvent		newEtwEvent = null;
            bool			bMatchConditions = false;
            bool			bValues = false;

		while (reader.Read()) 
            {
                switch (reader.NodeType) 
                {
                    case XmlNodeType.Element:                        
                        switch(reader.Name.ToUpper())
                        {
                            case "TESTCASELIST":
                                break;

                            case "TESTCASE":
                                // Starting a new TestCase commits the pending Event into its
                                // Measurement, the Measurement into the TestCase, and the TestCase
                                // into the table. Add throws if two test cases share an
                                // upper-cased name.
                                if(newTestCase != null)
                                {
                                    if(newMeasurement != null)
                                    {
                                        if(newEtwEvent != null)
                                        {
                                            VerifyParsedObject(newEtwEvent);
                                            newMeasurement.LookupEvents.Add(newEtwEvent);
                                            newEtwEvent = null;
                                        }
                                        VerifyParsedObject(newMeasurement);
                                        newTestCase.Measurements.Add(newMeasurement);
                                        newMeasurement = null;
                                    }
                                    VerifyParsedObject(newTestCase);
                                    this.testCaseList.Add(newTestCase.Name, newTestCase);
                                    bMatchConditions = false;
                                    bValues = false;
                                }
                                newTestCase = new TestCase();
                                // Upper-cased so that ParseForTestCase and ParseLogLine, which
                                // upper-case the log's mark text, can compare against it.
                                newTestCase.Name = reader.GetAttribute("Name").ToUpper();
                                break;

                            case "MEASUREMENT":
                                if(newTestCase == null)
                                {
                                    throw new Exception("Measurement found with no TestCase to associate.");
                                }
                                // A new Measurement commits the previous one together with its
                                // pending Event. The flags are cleared so Data under the new
                                // measurement needs its own MatchConditions or Values section.
                                if(newMeasurement != null)
                                {
                                    if(newEtwEvent != null)
                                    {
                                        VerifyParsedObject(newEtwEvent);
                                        newMeasurement.LookupEvents.Add(newEtwEvent);
                                        newEtwEvent = null;
                                    }
                                    VerifyParsedObject(newMeasurement);
                                    newTestCase.Measurements.Add(newMeasurement);
                                    bMatchConditions = false;
                                    bValues = false;
                                }
                                newMeasurement = new Measurement();
                                // Measurement names keep their original case, unlike test case,
                                // event and data names.
                                newMeasurement.Name = reader.GetAttribute("Name");
                                break;

                            case "TYPE":
                                if(newMeasurement == null)
                                {
                                    throw new Exception("Type found with no Measurement to associate.");
                                }
                                if(reader.Read() && reader.NodeType == XmlNodeType.Text)
                                {
                                    // This text becomes ABPerfCounterName. Process compares it
                                    // case-sensitively with "Elapsed Time" and "CPUUsage" to
                                    // choose how the value is computed, and any other text leaves
                                    // the value unset.
                                    newMeasurement.ABPerfCounterName = reader.Value;
                                }
                                else
                                {
                                    throw new Exception("ABPerfCounterName value not found.");
                                }
                                break;

                            case "EVENT":
                                if(newMeasurement == null)
                                {
                                    throw new Exception("Event found with no Measurement to associate.");
                                }
                                // A further Event in the same Measurement commits the previous one
                                // to LookupEvents. Their order in the file is the order in which
                                // GetNextLookupEvent expects them to appear in the log.
                                if(newEtwEvent != null)
                                {
                                    VerifyParsedObject(newEtwEvent);
                                    newMeasurement.LookupEvents.Add(newEtwEvent);
                                    bMatchConditions = false;
                                    bValues = false;
                                }
                                string sEvent = reader.GetAttribute("Name").ToUpper();
                                if(!this.eventList.ContainsKey(sEvent))
                                {
                                    throw new Exception("Unrecognized Event: "+sEvent);
                                }
                                else
                                {
                                    // A clone is taken so the match values set below and the
                                    // Repetition countdown in ParseLogLine stay on this
                                    // measurement's copy. The eventList template, and other
                                    // measurements using the same event, are never changed.
                                    newEtwEvent = (ETWEvent)((ETWEvent)this.eventList[sEvent]).Clone();
                                }
                                // A missing Repetition means 0. ParseLogLine records a match at
                                // once for 0 or 1, and for a larger count n it records only the
                                // n-th matching line. A measurement whose only lookup event has
                                // repetition 0 records every matching line.
                                string sRepetition = reader.GetAttribute("Repetition");
                                if(sRepetition == null)
                                {
                                    newEtwEvent.Repetition = 0;
                                }
                                else
                                {
                                    newEtwEvent.Repetition = System.UInt32.Parse(sRepetition);
                                }
                                break;
                            
                            case "MATCHCONDITIONS":
                                if(newEtwEvent == null)
                                {
                                    throw new Exception("MatchConditions found with no Event to associate.");
                                }
                                // Data elements that follow are read as match conditions until a
                                // Values, Event, Measurement or TestCase element changes the
                                // flags.
                                bMatchConditions = true;
                                bValues = false;
                                break;

                            case "VALUES":
                                if(newEtwEvent == null)
                                {
                                    throw new Exception("Values found with no Event to associate.");
                                }
                                // Data under Values only marks which fields hold the performance
                                // value; their text is not read.
                                bMatchConditions = false;
                                bValues = true;
                                break;

                            case "DATA":
                                // Data outside a MatchConditions or Values section is rejected.
                                if(!bMatchConditions && !bValues)
                                {
                                    throw new Exception("Data found with no MatchCond or Values to associate.");
                                }
                                string sData = reader.GetAttribute("Name").ToUpper();
                                // Only data names declared for this event in the event map are
                                // accepted, compared upper-cased.
                                if(!newEtwEvent.Data.ContainsKey(sData))
                                {
                                    throw new Exception("Unrecognized Event Data: "+sData);
                                }
                                else
                                {
                                    // This entry belongs to the cloned event, so setting its Value
                                    // affects only this measurement.
                                    ETWEventData newEtwEventData = (ETWEventData)newEtwEvent.Data[sData];
                                
                                    if(bMatchConditions)
                                    {
                                        if(reader.Read() && reader.NodeType == XmlNodeType.Text)
                                        {
                                            Type t = newEtwEventData.GetDataType();
                                            
                                            Type[] argsType = new Type[] {typeof(string)};
                                            // String conditions are trimmed of whitespace and then
                                            // of double quotes at either end, so a quoted value in
                                            // the map is stored without its quotes. A trailing
                                            // asterisk survives for the prefix test in IsMatch.
                                            if (newEtwEventData.GetDataType() == typeof(string))
                                            {
                                                string sVal = "";
                                                if (reader.Value != null)
                                                {
                                                    sVal = reader.Value.Trim();
                                                    sVal = sVal.Trim('\"'); 
                                                }
                                                newEtwEventData.Value = sVal;
                                            }
                                            else
                                            {
                                                // Other types are converted through their static
                                                // Parse(string), so Value holds the same boxed type
                                                // that log values are later parsed to. Text that
                                                // Parse rejects surfaces as a
                                                // TargetInvocationException from Invoke.
                                                System.Reflection.MethodInfo mi = t.GetMethod("Parse",argsType);
                                                object[] args = new object[] { reader.Value };
                                                newEtwEventData.Value = mi.Invoke(null, args);
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception("MatchCond Data value not found.");
                                        }
                                    }

                                    if(bValues)
                                    {
                                        // This flag is set on the field of the cloned event.
                                        // ParseForEvent also sets it on every field that had no
                                        // match value when a line matches.
                                        newEtwEventData.IsPerformanceValue = true;
                                    }
                                }
                                break;

                            default:
                                throw new Exception("Unknown element name: "+reader.Name);
                        }
                        break;
                }
            }
            reader.Close();
            
            // The last TestCase, Measurement and Event have no following element to commit them,
            // so they are committed here, innermost first.
            if(newTestCase != null)
            {
                if(newMeasurement != null)
                {
                    if(newEtwEvent != null)
                    {
                        VerifyParsedObject(newEtwEvent);
                        newMeasurement.LookupEvents.Add(newEtwEvent);
                        newEtwEvent = null;
                    }
                    VerifyParsedObject(newMeasurement);
                    newTestCase.Measurements.Add(newMeasurement);
                    newMeasurement = null;
                }
                VerifyParsedObject(newTestCase);
                this.testCaseList.Add(newTestCase.Name, newTestCase);
            }

            Trace.IndentLevel--;
        }

        /// <summary>
        /// Validates the parsed object
        /// </summary>
        /// <param name="ParsedObj"></param>
        private void VerifyParsedObject(object ParsedObj)
        {
            Trace.IndentLevel++;
            // This checks only for empty names, a missing counter name, an event without data, and
            // data without a type; any other kind of object throws.
            if(ParsedObj is TestCase)
            {
                TestCase tc = (TestCase)ParsedObj;
                if(tc.Name == "")
                {
                    throw new Exception("TestCase has no name.");
                }
            }
            else if (ParsedObj is Measurement)
            {
                Measurement m = (Measurement)ParsedObj;
                if(m.Name == "")
                {
                    throw new Exception("Measurement has no name.");
                }
                // ABPerfCounterName starts as an empty string in Measurement's constructor, so a
                // Measurement with no Type element is rejected here.
                if(m.ABPerfCounterName == "")
                {
                    throw new Exception("Measurement has no ABPerfCounterName.");
                }
            }
            else if (ParsedObj is ETWEvent)
            {
                ETWEvent ee = (ETWEvent)ParsedObj;
                if(ee.Name == "")
                {
                    throw new Exception("Event has no name.");
                }
                // An event map entry needs at least one Data element, so the clones given to test
                // cases carry at least one field.
                if(ee.Data.Count == 0)
                {
                    throw new Exception("Event found with no data: "+ee.Name);
                }
            }
            else if (ParsedObj is ETWEventData)
            {
                ETWEventData ed = (ETWEventData)ParsedObj;
                if(ed.Name == "")
                {
                    throw new Exception("Data has no name.");
                }
                // A type is set only by a Type element, so Data without one is rejected.
                if(ed.GetDataType() == null)
                {
                    throw new Exception("Data has invalid data type.");
                }
            }
            else
            {
                throw new Exception("Unrecogized ParsedObj");
            }
            Trace.IndentLevel--;
        }

        private void SkipHeaders(StreamReader XperfLogReader)
        {
            Trace.IndentLevel++;

            string logLine			= null;
            char [] splitChars		= {','};
            string [] logFileTokens;

            while((logLine = XperfLogReader.ReadLine()) != null)
            {
                // The first field is compared exactly, case-sensitively and without trimming, so
                // only a line that starts with EndHeader followed by a comma or the line end ends
                // the header. The reader is left on the first record after it.
                logFileTokens = logLine.Split(splitChars, 10);
                if(logFileTokens[0] == "EndHeader")
                {
                    break;
                }
            }

            // Without an EndHeader line no log records can be located, so reaching end of file
            // here is an error.
            if(logLine == null)
            {
                throw new Exception("Reached EOF while skipping Headers");
            }

            Trace.IndentLevel--;
        }

        private bool IsParseCompleted(Hashtable TestCaseList)
        {		
            Trace.IndentLevel++;
            // Returns true only when every test case in the table has seen its end mark; an empty
            // table also gives true.
            foreach(TestCase tc in TestCaseList.Values)
            {
                if(!tc.IsParseCompleted)
                {
                    // The indent is lowered here too, because this early return skips the
                    // decrement at the end.
                    Trace.IndentLevel--;
                    return false;
                }
            }
            Trace.IndentLevel--;
            return true;
        }
        
        /// <summary>
        /// Parses a record of an Xperf Log File.
        /// </summary>
        /// <param name="CurTestCase"></param>
        /// <param name="LogLine"></param>
        private void ParseLogLine(TestCase CurTestCase, string LogLine)
        {
            int i;

            // Split Event Log line into tokens
            char [] splitChars		= {','};
            string [] logFileTokens;

            // The line is split into at most 10 fields, and the record type in field 0 is trimmed
            // and upper-cased before comparison.
            logFileTokens = LogLine.Split(splitChars,10);
            string sType = logFileTokens[0].Trim().ToUpper();

            // Mark records are never offered to measurements. Only the current test case's end
            // mark, read upper-cased from field 2, is acted on; for example, a test case
            // MYTESTCASE ends on a mark of MyTestCase_End, and any other mark is ignored.
            if(sType == "MARK")
            {
                string sMark = logFileTokens[2].Trim().ToUpper();
                if(sMark == CurTestCase.Name + "_END")
                {
                    CurTestCase.IsParseCompleted = true;
                    return;
                }
            }
            else
            {
                // Each line is offered to every measurement of the test case, and each measurement
                // waits on its own next lookup event, so measurements advance independently.
                for(i=0; i < CurTestCase.Measurements.Count; i++)
                {
                    // check for macro events in Measurement element like BM_Start, BM_End
                    Measurement curMeasurement = (Measurement)CurTestCase.Measurements[i];
                    ETWEvent lookupEvent = curMeasurement.GetNextLookupEvent();
                    if(lookupEvent != null)
                    {
                        ETWEvent parsedEvent = ParseForEvent(ref curMeasurement, lookupEvent, LogLine);

                        if(parsedEvent != null)
                        {							
                            // For a Repetition n above 1, each matching line lowers n by one on
                            // the measurement's copy, and the line that finds it at 1 is recorded.
                            // For example, Repetition 3 skips two matching lines and records the
                            // third, and ParseForEvent still counts the skipped lines as matching.
                            if(lookupEvent.Repetition == 1 || lookupEvent.Repetition == 0)    
                            {
                                curMeasurement.ParsedEvents.Add(parsedEvent);
                            }
                            else
                            {
                                lookupEvent.Repetition -= 1;
                            }
                        }
                    }
                }
            }
        }

        private TestCase ParseForTestCase(string LogLine)
        {
            TestCase retVal = null;

            // Split Event Log line into tokens
            char [] splitChars		= {','};
            string [] logFileTokens = LogLine.Split(splitChars,10);

            string sType = logFileTokens[0].Trim().ToUpper();
            if(sType == "MARK")
            {
                // A start mark is the test case name, bare or with the "_START" suffix.
                string sMark = logFileTokens[2].Trim().ToUpper();
                // For example, a mark of MyTestCase_Start becomes MYTESTCASE_START. If no test
                // case has that exact name, the suffix is removed and MYTESTCASE is looked up, so
                // a test case may be named with or without the suffix.
                if(sMark.EndsWith("_START") && !this.testCaseList.ContainsKey(sMark))
                    sMark = sMark.Substring(0, sMark.Length - "_START".Length);
                if(this.testCaseList.ContainsKey(sMark))
                {
                    // This is the shared TestCase object from the table, so the caller's updates
                    // land in the returned results.
                    retVal = (TestCase)this.testCaseList[sMark];
                }
            }

            return retVal;
        }

        /// <summary>
        /// The parse method creates a cloned copy of the Event we are looking for and
        /// then parses the current line to get the data from the Columns specified in
        /// the EventMap and checks to see if it matches with what we are searching for.
        /// If the data matches we consider the event to be "parsed" and return the 
        /// filled event otherwise we return null.
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="LookupEvent"></param>
        /// <param name="LogLine"></param>
        /// <returns></returns>
        private ETWEvent ParseForEvent(ref Measurement measurement, ETWEvent LookupEvent, string LogLine)
        {
            ETWEvent parsedEvent = null;

            // Split Event Log line into tokens
            char [] splitChars		= {','};
            // The line is split into at most 20 fields, so a data column index must be below 20,
            // and the last field keeps the remainder of the line including any commas.
            string [] logFileTokens = LogLine.Split(splitChars,20);

            // Check if it's the event we are interested in.
            string sType = logFileTokens[0].Trim().ToUpper();
            // LookupEvent.Name was upper-cased when the event map was loaded, so the log's event
            // type matches case-insensitively.
            if(sType == LookupEvent.Name)
            {
                // The clone carries the match values from the test case map. Fields without one
                // are filled from this line, and the lookup event itself is left unchanged.
                parsedEvent = (ETWEvent)LookupEvent.Clone();
                bool isMatch = parsedEvent.Data.Values.Count > 0;

                foreach(ETWEventData data in parsedEvent.Data.Values)
                {
                    // Column indexes the split line directly. The text is converted with the field
                    // type's static Parse(string) when that type has one, and is kept as the raw
                    // string for String and Object fields.
                    string sLogText = logFileTokens[data.Column].Trim();
                    Type t = data.GetDataType();
                    
                    Type[] argsType = new Type[] {typeof(string)};
                    System.Reflection.MethodInfo mi = t.GetMethod("Parse",argsType);

                    object val = null;
                    if(mi != null)
                    {
                        object[] args = new object[] { sLogText };
                        val = mi.Invoke(null, args);
                    }
                    else
                    {
                        val = sLogText;
                    }

                    // A field with no match value is captured from this line and becomes a result
                    // field.
                    if(data.Value == null)
                    {
                        data.Value = val;
                        data.IsPerformanceValue = true; // only one data item per Event can hold the overall performance value
                    }
                    else
                    {
                        // The two sides are compared as the string forms of their parsed values.
                        // For example, a condition of 007 stored as Int32 becomes 7 and matches a
                        // log text of 7.
                        if(!IsMatch(val.ToString(), data.Value.ToString()))
                        {
                            isMatch = false;
                            // One failed condition discards the whole event, and the remaining
                            // fields are not read.
                            parsedEvent = null;
                            break;
                        }
                    }
                }

                // increment # of total events and relative events in order to calculate event frequency
                measurement.TotalEventsCount += 1;
                // Each line of this event type that reaches here counts toward the total, and only
                // lines that meet every condition count as matching. Process uses this ratio for
                // CPUUsage.
                if(isMatch)
                {
                     measurement.MatchingEventsCount += 1;
                }
            }

            return parsedEvent;
        }

        /// <summary>
        /// Validates whether or not the string passed in from the log matches with
        /// the one specified in the TestCaseMap.xml. Use a trailing * for starts with,
        /// otherwise a case insensitive equality is done.
        /// </summary>
        /// <param name="LogText"></param>
        /// <param name="XmlData"></param>
        /// <returns></returns>
        private bool IsMatch(string LogText, string XmlData)
        {
            LogText = LogText.Trim();
            XmlData = XmlData.Trim();
            // The trailing asterisk selects a prefix test. Trim('*') strips asterisks from both
            // ends, and the prefix test is case-sensitive, unlike the equality below: Status*
            // matches Status_02 but not status_02.
            if(XmlData.EndsWith("*"))
            {
                XmlData = XmlData.Trim('*');
                // doing a starts with - to support "Status" for status_01, 02, 03
                return LogText.StartsWith(XmlData);
            }
            else
            {
                // include ToLower to support case insensitive matches
                return  LogText.ToLower() == XmlData.ToLower();
            }
        }

        /// <summary>
        /// Calculate the Time Between two Events or Frequency of an Event
        /// </summary>
        /// <param name="TC"> TestCase </param>
        private void Process(TestCase TC) 
        {
            Trace.IndentLevel++;
            foreach(Measurement m in TC.Measurements)
            {
                // Counter names are compared case-sensitively, and a measurement with any other
                // counter name keeps a null Value.
                switch(m.ABPerfCounterName)
                {
                    case "Elapsed Time":                            
                        // Only the first two recorded events are used, in the order their lookup
                        // events matched, and the TIMESTAMP field is read from each. The unboxing
                        // cast needs TIMESTAMP declared as UINT32 in the event map, or it throws
                        // InvalidCastException. The subtraction is unsigned: 275825 minus 110700
                        // gives 165125, while an end stamp below the start wraps around instead of
                        // going negative.
                        if(m.ParsedEvents.Count >= 2)
                        {
                            ETWEvent startEvent	= (ETWEvent)m.ParsedEvents[0];
                            ETWEvent endEvent	= (ETWEvent)m.ParsedEvents[1];
                            
                            ETWEventData startTimeEventData = (ETWEventData)startEvent.Data["TIMESTAMP"];
                            ETWEventData endTimeEventData = (ETWEventData)endEvent.Data["TIMESTAMP"];
                            
                            uint startTime = (uint)startTimeEventData.Value;
                            uint endTime = (uint)endTimeEventData.Value;

                            m.Value = (endTime - startTime).ToString();
                        }
                        break;

                    case "CPUUsage":
                        // The value is the percentage of offered lines of the lookup event type
                        // that met every condition, formatted with three decimals in the current
                        // culture; for example, 3 matching out of 8 gives 37.500. With no such
                        // lines, Value stays null.
                        if(m.TotalEventsCount > 0)
                        {
                            double dMM = (double) m.TotalEventsCount;
                            double dSM = (double) m.MatchingEventsCount;
                            if(dMM == 0)
                            {
                                m.Value = "0.000";
                            }
                            else
                            {
                                m.Value = ((dSM / dMM)*100).ToString("0.000");
                            }
                        }
                        break;
                }
            }
            Trace.IndentLevel--;
        }
    }
}
