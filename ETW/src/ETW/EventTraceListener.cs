using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security;

namespace ETW
{
	// Publicly accessible wrapper class
	public class EventTraceListener : IDisposable
	{
		public static TraceSwitch TraceSwitch = new TraceSwitch("ETWSwitch", "used for tracing");

		// Constants
		internal const uint TRUE = 1;
		internal const uint FALSE = 0;
		/// <summary>
		/// All 64 bits set; used as the "no handle" marker for both the logger and the consumer
		/// session.
		/// </summary>
		internal const ulong INVALID_HANDLE_VALUE = UInt64.MaxValue;

		internal const uint WNODE_FLAG_TRACED_GUID = 0x00020000;
		internal const uint EVENT_TRACE_REAL_TIME_MODE = 0x00000100;
		internal const uint EVENT_TRACE_CONTROL_STOP = 1;

		// structures
		[StructLayout(LayoutKind.Explicit, Size=152, CharSet=CharSet.Unicode)]
		internal struct LOGGERINFO
		{
			[FieldOffset(0)]
			internal Diagnostics.EVENT_TRACE_PROPERTIES TraceProperties;
			/// <summary>
			/// Starts at 120, the size of EVENT_TRACE_PROPERTIES; LoggerNameOffset is set to that
			/// same value. The name is held in place, in the 32 bytes up to 152.
			/// </summary>
			[FieldOffset(120), MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
			internal string szLoggerName;
		}

		// Members
		private bool m_etwDone;
		private Thread m_etwThread;				// thread handle of the currently active thread
		internal Guid m_gControlGuid;			// GUID of the trace
		internal Diagnostics.PEVENT_CALLBACK m_StreamTraceEvent;// Callback function pointer
		internal Diagnostics.PEVENT_TRACE_BUFFER_CALLBACKW m_StreamTraceBuffer;

		internal LOGGERINFO m_LoggerInfo;
		internal UInt64 m_SessionConsumer;
		internal UInt64 m_SessionLogger;
		internal UInt32 m_uiTraceFlag;
		internal bool m_bDisposed;

		internal string m_szLogger;

		// Internal methods
		internal void FinalConstruct()
		{
			m_SessionConsumer = INVALID_HANDLE_VALUE;
			m_SessionLogger = INVALID_HANDLE_VALUE;
			m_etwThread = null;
			m_uiTraceFlag = 0;
			m_LoggerInfo = new LOGGERINFO();
		}

		// Listens for the provider with this control GUID; Start opens its session.
		public EventTraceListener(string szControlGuid)
		{
			FinalConstruct();
			m_gControlGuid = new Guid(szControlGuid);
			m_etwDone = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
			

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes Stop and Join run only once, however often Dispose is called.
			if (!m_bDisposed)
			{
				m_bDisposed = true;
				Stop();
				
				if (m_etwThread != null)
				{
					// Stop runs first so that ProcessTrace can return; joining before it could
					// wait indefinitely.
					m_etwThread.Join();
					m_etwThread = null;
				}
			}
		}
			
		~EventTraceListener()
		{
			Dispose(false);
		}

		// Start internal thread to get events and call callback method
		public bool Start(Diagnostics.PEVENT_CALLBACK pStreamTraceEvent, Diagnostics.PEVENT_TRACE_BUFFER_CALLBACKW pStreamTraceBuffer, uint uiTraceFlag)
		{
			// Reuses the logger name stored by an earlier call.
			return Start(pStreamTraceEvent, pStreamTraceBuffer, uiTraceFlag, m_szLogger);
		}

		public bool Start(Diagnostics.PEVENT_CALLBACK pStreamTraceEvent, Diagnostics.PEVENT_TRACE_BUFFER_CALLBACKW pStreamTraceBuffer, uint uiTraceFlag, string szLogger)
		{
			// A session is opened only while m_etwDone is true; otherwise the call reports success
			// and changes nothing.
			if (m_etwDone)
			{
				m_szLogger = szLogger;
				// we need to initialize the session first!
				if (InitializeETWLogging(uiTraceFlag))
				{
					// Keeps the delegates referenced while native code holds pointers to them.
					m_StreamTraceEvent = pStreamTraceEvent;
					m_StreamTraceBuffer = pStreamTraceBuffer;
				
					// Open the consumer part of the trace
					Diagnostics.EVENT_TRACE_LOGFILE etlogger = new Diagnostics.EVENT_TRACE_LOGFILE();

					etlogger.EventCallback = pStreamTraceEvent;
					etlogger.BufferCallback = pStreamTraceBuffer;

					// Real-time mode reads events live from the session named LoggerName rather
					// than from a file.
					etlogger.LogFileMode = EVENT_TRACE_REAL_TIME_MODE;
					etlogger.LoggerName = m_szLogger;

					m_SessionConsumer = Diagnostics.OpenTrace(ref etlogger);
					if (m_SessionConsumer == INVALID_HANDLE_VALUE)
					{
						String szMsg;
						szMsg = String.Format("EventTraceListener: Error {0}: Invalid Handle returned by OpenTrace!", Win32.Security.GetLastError().ToString());
						// Stop the session that InitializeETWLogging started and enabled.
						m_etwDone = false;
						Stop();
					}
					else
					{
						// start the internal etw thread
						m_etwDone = false;

						// Clearing this lets a later Dispose stop this run again.
						m_bDisposed = false;
					
						m_etwThread = new Thread(new ThreadStart(StartETW));
						m_etwThread.Start();

						// all done now...
						return true;
					}
				}
			}
			else
			{
				// if we're already running, we don't need to restart
				return true;
			}
			
			return false;
		}

		// request stop
		public void Stop()
		{
			if (!m_etwDone)
			{
				// Set before any handle is closed, so StreamTraceBuffer already returns 0 while
				// the session shuts down.
				m_etwDone = true;
				// Order: disable the provider, stop the session, then close its handle.
				if (m_SessionLogger != INVALID_HANDLE_VALUE)
				{
					// stop event tracing
					Diagnostics.EnableTrace(FALSE, m_uiTraceFlag, 0, ref m_gControlGuid, m_SessionLogger);
			
					// stop trace session
					Diagnostics.ControlTrace(m_SessionLogger, null, ref m_LoggerInfo, EVENT_TRACE_CONTROL_STOP);

					// close the etw logging session
					Diagnostics.CloseTrace(m_SessionLogger);
					// Reset so a repeated Stop does not close the same handle twice.
					m_SessionLogger = INVALID_HANDLE_VALUE;
				}
				if (m_SessionConsumer != INVALID_HANDLE_VALUE)
				{
					Diagnostics.CloseTrace(m_SessionConsumer);
					m_SessionConsumer = INVALID_HANDLE_VALUE;
				}
			}
		}

		public bool Enabled
		{
			get { return !m_etwDone; }
		}

		// Our worker function calling the ETW API
		internal unsafe void StartETW()
		{
			try
			{
				// process all available events in our stream
				if (m_SessionConsumer != INVALID_HANDLE_VALUE)
				{
					uint uiRes;
					uint uiCount = 0;
					do
					{
						// Calls ProcessTrace at most 3 times in total, and repeats only while it
						// returns 4206.
						uiRes = Diagnostics.ProcessTrace(ref m_SessionConsumer, 1, null, null);
						String szMsg;
						szMsg = String.Format("EventTraceListener: ProcessTrace Exited with 0x{0:x}!", uiRes);
						uiCount++;

					} while (uiRes == 4206 && uiCount < 3);
				}
			}
			catch(ThreadAbortException)
			{}
			catch(ThreadInterruptedException)
			{}
		}

		// start the event consumer session
		internal bool InitializeETWLogging(uint uiTraceFlag)
		{
			m_uiTraceFlag = uiTraceFlag;

			// Initialize structure
			m_LoggerInfo.TraceProperties.Wnode.BufferSize = (UInt32) Marshal.SizeOf(m_LoggerInfo);
			m_LoggerInfo.TraceProperties.Wnode.Flags = WNODE_FLAG_TRACED_GUID;
			m_LoggerInfo.TraceProperties.Wnode.ClientContext = 1;
			m_LoggerInfo.TraceProperties.Wnode.Guid = m_gControlGuid;
			// 4 KB buffers, with between 8 and 32 of them; FlushTimer delivers events at least
			// once a second.
			m_LoggerInfo.TraceProperties.BufferSize = 4;
			m_LoggerInfo.TraceProperties.MinimumBuffers = 8;
			m_LoggerInfo.TraceProperties.MaximumBuffers = 32;
			m_LoggerInfo.TraceProperties.LogFileMode = EVENT_TRACE_REAL_TIME_MODE;
			m_LoggerInfo.TraceProperties.FlushTimer = 1;
			m_LoggerInfo.TraceProperties.EnableFlags = 1;
			m_LoggerInfo.TraceProperties.AgeLimit = 1;			
			m_LoggerInfo.TraceProperties.LoggerNameOffset = (UInt32) Marshal.SizeOf(m_LoggerInfo.TraceProperties);
			m_LoggerInfo.szLoggerName = m_szLogger;

			// prior to everything make sure we kill the logging session first
			Diagnostics.ControlTrace(0, m_szLogger, ref m_LoggerInfo, EVENT_TRACE_CONTROL_STOP);	

			// Start Logger: this defines a session to receive the events
			uint uiRes = Diagnostics.StartTrace(out m_SessionLogger, m_szLogger, ref m_LoggerInfo);
			if (uiRes == 0)
			{
				// Enable Trace : this will enable the sources defined by the GUID for this session - start sending the traces
				uint ui = Diagnostics.EnableTrace(TRUE, m_uiTraceFlag, 1, ref m_gControlGuid, m_SessionLogger);
			
				if (ui == 0)
					return true;
				else
				{
					String szMsg;
					szMsg = String.Format("EventTraceListener: Error {0}: Error calling EnableTrace!", ui);
					// Stop the session that StartTrace started.
					m_etwDone = false;
					Stop();
				}
			}
			else
			{
				String szMsg;
				szMsg = String.Format("EventTraceListener: Error 0x{0:X}: Error calling StartTrace!", uiRes);
			}

			return false;
		}

		// StreamTraceBuffer
		// callback for the ETW loop
		public uint StreamTraceBuffer([In] ref Diagnostics.EVENT_TRACE_LOGFILE pLogFile)
		{
			// 0 makes ProcessTrace return once Stop has been requested.
			if (m_etwDone)
				return 0;	// stop
			else
				return 1; // continue
		}

		/// <summary>
		/// Returns 0 on success, or the Win32 error of the first call that fails. On failure the
		/// strings stay empty; uiSessionId stays 0 if the lookup itself failed.
		/// </summary>
		public static int GetInfoFromProcessId([In]uint uiProcessId, out uint uiSessionId, out string sSessionUser, out string sSessionDomain)
		{
			int lastError = 0;

			sSessionUser = "";
			sSessionDomain = "";
			uiSessionId = 0;

			// enable the SeDebugPrivilege
			Win32.Security.EnablePrivilegeInCurrentProcess("SeDebugPrivilege",true);

			if (WTS.ProcessIdToSessionId(uiProcessId, out uiSessionId))
			{
				String	ppBuffer;
				UInt32	pBytesReturned;

				if (!WTS.WTSQuerySessionInformation(WTS.WTS_CURRENT_SERVER, uiSessionId, WTS.WTS_INFO_CLASS.WTSUserName, out ppBuffer, out pBytesReturned))
				{
					lastError = Marshal.GetLastWin32Error();
				}
				else
				{
					String ppBuffer2;
					if (!WTS.WTSQuerySessionInformation(WTS.WTS_CURRENT_SERVER, uiSessionId, WTS.WTS_INFO_CLASS.WTSDomainName, out ppBuffer2, out pBytesReturned))
					{
						lastError = Marshal.GetLastWin32Error();
						// Frees the user-name buffer when the domain query fails.
						WTS.WTSFreeMemory(ppBuffer);
					}
					else
					{
						// Copies into managed strings before the native buffers are freed.
						sSessionUser = new String(ppBuffer.ToCharArray());
						sSessionDomain = new String(ppBuffer2.ToCharArray());
						WTS.WTSFreeMemory(ppBuffer);
						WTS.WTSFreeMemory(ppBuffer2);
					}
				}
			}
			else
			{
				lastError = Marshal.GetLastWin32Error();
			}

			Win32.Security.EnablePrivilegeInCurrentProcess("SeDebugPrivilege",false);

			return lastError;
		}
	}

} // end namespace
