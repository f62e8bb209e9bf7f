/*
 * Listens for ETW trace events on a background thread, turns each matching event into an FPDEvent,
 * and lets callers check the events that arrived against the ones they expected. The constructor
 * starts a worker thread. That thread creates the listener, sends every event to
 * EventHandler.StreamTraceEvent, and waits until CleanUpFPD sets wmiDone. StreamTraceEvent filters
 * events by class GUID and reads three strings from the payload. It resolves the session through
 * FPDSessionTracker, maps the name with FPDUtils, and feeds the result into the static FPDSink and
 * FPDStatusQuery. GetFeedback drains FPDSink again and again until every expected event is matched
 * or the timeout passes.
 */
using System;
using System.Threading;
using System.Diagnostics;
using ETW;

using static ETW.Diagnostics;

namespace ehFPDEventLib
{
	public class FPD
	{
		public static TraceSwitch TraceSwitch = new TraceSwitch("FPDSwitch", "used for tracing" );

		Thread wmiThread = null;
		/// <summary>
		/// Static, so it is shared by every FPD instance; each worker thread assigns it when
		/// StartWMI runs.
		/// </summary>
		static ETW.EventTraceListener m_Listener = null;
		/// <summary>
		/// Written by CleanUpFPD on the caller's thread and polled by the worker loop in StartWMI.
		/// </summary>
		bool wmiDone = false;
		internal const string GUID_FPD_CTL = "{C91C3D58-38CD-4ad3-9A88-5456D3E117E7}";

		
		/// <summary>
		/// constructor
		/// </summary>
		public FPD()
		{
			// Start returns before StartWMI has created the listener, so m_Listener can still be
			// null when the constructor returns.
			wmiThread = new Thread(new ThreadStart(StartWMI));
			wmiThread.Start();
		}

		/// <summary>
		/// starts WMI
		/// </summary>
		public void StartWMI()
		{
			try
			{
				m_Listener = new ETW.EventTraceListener(GUID_FPD_CTL);
				m_Listener.Start(new PEVENT_CALLBACK(EventHandler.StreamTraceEvent), 
				null, 0, "ehFPDEventLib");
				// Keeps the worker alive, checking every 100 ms, until CleanUpFPD sets wmiDone;
				// the listener is disposed here afterwards.
				while(wmiDone == false)
				{
					Thread.Sleep(100);
				}
				m_Listener.Dispose();
			}
			catch(ThreadInterruptedException e)
			{
				// Only an interrupt of the sleeping thread is caught and written to the console.
				System.Console.WriteLine("ehFPDEventLib StartWMI Error: {0}", e.ToString());
			}

		}

		/// <summary>
		/// query FPD state
		/// </summary>
		/// <param name="xmlTag"></param>
		/// <returns>string</returns>
		public string QueryFPDState(string xmlTag)
		{
			return FPDSink.QueryState(xmlTag);
		}

		/// <summary>
		/// resets the events
		/// </summary>
		public static void ResetEvents()
		{
			// Clears only the queue of pending events; the state tables in FPDSink keep their
			// values.
			FPDSink.ResetEvents();
		}

		/// <summary>
		/// cleanup
		/// </summary>
		public void CleanUpFPD()
		{
			// The listener is null until the worker thread has created it; that thread disposes
			// it too once wmiDone is set.
			if (m_Listener != null)
				m_Listener.Dispose();
			// The worker sees this on its next 100 ms check and leaves its loop.
			wmiDone = true;
		}

		/// <summary>
		/// get the feedback from fpd
		/// </summary>
		/// <param name="expectedEvents"></param>
		/// <param name="nTimeOut"></param>
		/// <param name="SendCommandTime"></param>
		/// <returns>FPDResult</returns>
		public FPDResult GetFeedback(FPDEventCollection expectedEvents, int nTimeOut, DateTime SendCommandTime)
		{
			int count = 0;
			// The timeout is measured in milliseconds from SendCommandTime, not from when this
			// method is entered.
			DateTime now = SendCommandTime;
			FPDResult result = new FPDResult();

			try
			{
				//get the actual events that did come back
				result.ActualEvents = FPDSink.GetFPDEvents();

				bool done = false;
				bool bFailed = false;
				count = expectedEvents.Count;

				// With no expected events the result passes at once, after the queue has been
				// drained into ActualEvents.
				if(count == 0)
				{
					result.ResultType = ResultType.pass;
					result.sErrorMessage = "no expected events";
					return result;
				}

				bool bFirstTime = true;
				FPDEvent firstEvent = null, lastEvent = null;
				double finalTime = 0.0;
				double startTime = 0.0;
				// Starts at method entry and is moved to the moment the first trackTime event is
				// found.
				DateTime startWaitTime = DateTime.Now;

				while(!done)
				{
					// count is reset to the full expected count on every pass, so all expected
					// events must match within a single pass over the list.
					count = expectedEvents.Count;
					foreach(FPDEvent fpdEvent in expectedEvents)
					{
						//relative
						if (fpdEvent.bRelative)
						{
							//let's find the first/start time
							//find out what startTime is.
							if(bFirstTime)
							{
								// The first trackTime in the accumulated events fixes startTime
								// once; until one arrives, the lookup repeats on each pass.
								firstEvent = result.ActualEvents.GetFirstTrackTime();
								if(firstEvent != null)
								{
									bFirstTime = false;
									startTime = Convert.ToDouble(firstEvent.sValue);
									startWaitTime = DateTime.Now;
								}
							}
							//let's find the end time
							if (TimeOutHelper.GetTimeDiff(startWaitTime) > fpdEvent.nWait)
							{
								//find out what finalTime is.
								lastEvent = result.ActualEvents.GetLastTrackTime();
								if (lastEvent != null)
								{
									finalTime = Convert.ToDouble(lastEvent.sValue);
									// Speed is the track time advanced per second of waiting; for
									// example, startTime 10, finalTime 15 and nWait 5000 give
									// (15-10)*1000/5000 = 1.0. nWait on the actual event then
									// stores startTime truncated to an int.
									lastEvent.dSpeed = (finalTime - startTime)*1000/fpdEvent.nWait;
									fpdEvent.dSpeed = lastEvent.dSpeed;
									lastEvent.bRelative = true;
									lastEvent.nWait = (int)startTime;
									count--;

								}
							}
							
							if (count == 0 )
							{
								done = true;
								break;
							}
						}
				
						//not relative
						else if (result.ActualEvents.Contains(fpdEvent))
						{
							count--;
							if(count == 0)
							{
								done = true;
								break;
							}
						}


						// Reached after each expected event that did not finish the match. If the
						// timeout has not passed, it sleeps 50 ms and appends newly queued events,
						// so one pass over n events takes about n × 50 ms.
						if (!done)
						{
							//time expired
							if((TimeOutHelper.GetTimeDiff(now))>= nTimeOut)
							{
								result.ResultType = ResultType.failContinue;
								System.Text.StringBuilder eventString = new System.Text.StringBuilder();
							
								// The message lists every expected event name, not only the ones
								// still missing.
								eventString.Append("Expected FPD events not received: ");
								foreach(FPDEvent ev in expectedEvents)
								{
									eventString.Append(ev.eFPD + ", ");
								}

								result.sErrorMessage = eventString.ToString();

								done = true;
								bFailed = true;
								break;
							}

							//sleep 50ms before polling
							Thread.Sleep(50);

							//now get recent events
							result.ActualEvents.AddRange(FPDSink.GetFPDEvents());
						}
					}				
				}

				// When the timeout ended the loop with events unmatched, count is still above
				// zero, so the message built above is replaced by the generic one.
				if(bFailed == false && count == 0)
				{
					result.ResultType = ResultType.pass;
				}
				else if (count > 0)
				{
					result.sErrorMessage = "Not all expected events came back.";
					System.Console.WriteLine(result.sErrorMessage);
					result.ResultType = ResultType.failContinue;
				}  

					
						
			}
			catch(Exception e)
			{
				result.ResultType = ResultType.failAbort;
				result.sErrorMessage = "FPD - Internal Exception occurred: " + e.ToString();
				System.Console.WriteLine("ehFPDEventLib GetFeedback Error: {0}", e.ToString());
			}

			return result;
		}

		/// <summary>
		/// nested class - handles the ETW events
		/// </summary> 
		public class EventHandler
		{
			internal const string GUID_FPD_CLASS = "{B94DEB19-CFFB-43f4-8778-F34C2F93DA0A}";
			/// <summary>
			/// The payload is read as fixed-width UTF-16 fields: the id starts at char 0, the name
			/// at char 60 and the value at char 90 (60+30).
			/// </summary>
			internal const int MAX_ID = 60;
			internal const int MAX_NAME = 30;
			internal const int MAX_VALUE = 50;

			public static unsafe void StreamTraceEvent(ref EVENT_TRACE pEvent) 
			{	
				// Locking on the type object makes callbacks update the static tables one event at
				// a time.
				System.Threading.Monitor.Enter(typeof(EventHandler));
				try
				{
					//only handle FPD events here
					if (pEvent.Header.Guid == new System.Guid(GUID_FPD_CLASS))
					{	
						//get fpd event.
						char* pData;

						pData = (char*)pEvent.MofData;
						// new string(char*) reads up to the first null character, so each field
						// must end with a null inside its slot.
						string id = new string(pData);
						string name = new string(&pData[MAX_ID]);
						string value = new string(&pData[MAX_ID+MAX_NAME]);

						DateTime eventTime = DateTime.FromFileTime(pEvent.Header.TimeStamp);
						UInt32 pid = pEvent.Header.ProcessId;
						// The session is resolved from the raw name (such as "CD"), while FPDSink
						// stores values under the mapped XML tag.
						VALIDSESSIONS session = FPDSessionTracker.GetSession(id, name, value);
						String xmlTag = FPDUtils.GetTagAsXMLTag(name);
						FPDEvent fpdEvent = 
							new FPDEvent(xmlTag, value, session);

						FPDSink.AddEvent(fpdEvent);
						FPDSink.AddState(xmlTag, value, session);
						FPDStatusQuery.UpdateStatus(name, value, session);

						Console.WriteLine(" {0} FPD event received from pid {1}: <{2} session=\"{3}\">{4}</{2}>", eventTime, pid, xmlTag, session, value);
					}

				}
				finally
				{
					System.Threading.Monitor.Exit(typeof(EventHandler));
				}
			}
		}
	}
}
