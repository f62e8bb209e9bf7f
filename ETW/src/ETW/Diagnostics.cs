/*
 * Declares the advapi32 event tracing calls and the explicit-layout structures they exchange, as
 * EventTraceListener uses them. It stops any session of the same name with ControlTrace, starts
 * one with StartTrace and enables the provider with EnableTrace. It then opens a real-time
 * consumer with OpenTrace and pumps events with ProcessTrace on a worker thread. Stopping disables
 * the provider, sends the stop code and then runs CloseTrace on both handles; every offset must
 * match the native layout byte for byte.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ETW
{
	/// <summary>
	/// The attribute makes the runtime skip its stack walk for unmanaged code permission on these
	/// calls.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public class Diagnostics
	{
		/// <summary>
		/// Offsets give each string, delegate and pointer four bytes, matching a layout with
		/// four-byte pointers, and the nested sizes chain: CurrentEvent at 24 plus its 88 bytes
		/// reaches 112, and LogfileHeader at 112 plus 272 reaches 384.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size=416, CharSet=CharSet.Unicode)]
		public struct EVENT_TRACE_LOGFILE
		{
			[FieldOffset(0), MarshalAs(UnmanagedType.LPTStr)]
			internal string LogFileName;
			[FieldOffset(4), MarshalAs(UnmanagedType.LPTStr)]
			internal string LoggerName;
			[FieldOffset(8)]
			internal Int64 CurrentTime;
			[FieldOffset(16)]
			internal UInt32 BuffersRead;
			[FieldOffset(20)]
			internal UInt32 LogFileMode;
			[FieldOffset(24)]
			internal EVENT_TRACE CurrentEvent;
			[FieldOffset(112)]
			internal TRACE_LOGFILE_HEADER LogfileHeader;
			/// <summary>
			/// Both delegates are marshaled as native function pointers; in the listener the buffer
			/// callback returns 0 to end ProcessTrace and 1 to go on, while EventCallback receives
			/// each event.
			/// </summary>
			[FieldOffset(384)]
			internal PEVENT_TRACE_BUFFER_CALLBACKW BufferCallback;
			[FieldOffset(388)]
			internal UInt32 BufferSize;
			[FieldOffset(392)]
			internal UInt32 Filled;
			[FieldOffset(396)]
			internal UInt32 EventsLost;
			[FieldOffset(400)]
			internal PEVENT_CALLBACK EventCallback;
			[FieldOffset(404)]
			internal UInt32 IsKernelTrace;
			[FieldOffset(408)]
			internal unsafe void* Context;
		}

		[StructLayout(LayoutKind.Explicit, Size=16)]
		internal struct SYSTEMTIME
		{
			[FieldOffset(0)]
			internal UInt16 wYear;
			[FieldOffset(2)]
			internal UInt16 wMonth;
			[FieldOffset(4)]
			internal UInt16 wDayOfWeek;
			[FieldOffset(6)]
			internal UInt16 wDay;
			[FieldOffset(8)]
			internal UInt16 wHour;
			[FieldOffset(10)]
			internal UInt16 wMinute;
			[FieldOffset(12)]
			internal UInt16 wSecond;
			[FieldOffset(14)]
			internal UInt16 wMilliseconds;
		}

		/// <summary>
		/// Each name is 32 UTF-16 characters held inline, 64 bytes, so StandardName at 4 ends at 68
		/// and DaylightName at 88 ends at 152; the last field at 168 plus 4 gives the size 172.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size=172, CharSet=CharSet.Unicode)]
		internal struct TIME_ZONE_INFORMATION
		{
			[FieldOffset(0)]
			internal Int32 Bias;
			[FieldOffset(4), MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
			internal string StandardName;
			[FieldOffset(68)]
			internal SYSTEMTIME StandardDate;
			[FieldOffset(84)]
			internal Int32 StandardBias;
			[FieldOffset(88), MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
			internal string DaylightName;
			[FieldOffset(152)]
			internal SYSTEMTIME DaylightDate;
			[FieldOffset(168)]
			internal Int32 DaylightBias;
		}

		[StructLayout(LayoutKind.Explicit, Size=272, CharSet=CharSet.Unicode)]
		internal struct TRACE_LOGFILE_HEADER
		{
			[FieldOffset(0)]
			internal UInt32 BufferSize;
			[FieldOffset(4)]
			internal UInt32 Version;
			[FieldOffset(8)]
			internal UInt32 ProviderVersion;
			[FieldOffset(12)]
			internal UInt32 NumberOfProcessors;
			[FieldOffset(16)]
			internal Int64 EndTime;
			[FieldOffset(24)]
			internal UInt32 TimerResolution;
			[FieldOffset(28)]
			internal UInt32 MaximumFileSize;
			[FieldOffset(32)]
			internal UInt32 LogFileMode;
			[FieldOffset(36)]
			internal UInt32 BuffersWritten;
			[FieldOffset(40)]
			internal UInt32 StartBuffers;
			[FieldOffset(44)]
			internal UInt32 PointerSize;
			[FieldOffset(48)]
			internal UInt32 EventsLost;
			[FieldOffset(52)]
			internal UInt32 CpuSpeedInMHz;
			[FieldOffset(56), MarshalAs(UnmanagedType.LPTStr)]
			internal string LoggerName;
			[FieldOffset(60), MarshalAs(UnmanagedType.LPTStr)]
			internal string LogFileName;
			/// <summary>
			/// TimeZone runs from 64 to 236, so BootTime starts at 240, the next eight-byte
			/// boundary.
			/// </summary>
			[FieldOffset(64)]
			internal TIME_ZONE_INFORMATION TimeZone;
			[FieldOffset(240)]
			internal Int64 BootTime;
			[FieldOffset(248)]
			internal Int64 PerfFreq;
			[FieldOffset(256)]
			internal Int64 StartTime;
			[FieldOffset(264)]
			internal UInt32 ReservedFlags;
			[FieldOffset(268)]
			internal UInt32 BuffersLost;
		}

		/// <summary>
		/// The 48-byte WNODE_HEADER comes first and the last field ends at 116, padded to 120; the
		/// listener sets LoggerNameOffset to this size and places the name right after it in the
		/// 152-byte LOGGERINFO.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size=120)]
		internal struct EVENT_TRACE_PROPERTIES
		{
			[FieldOffset(0)]
			internal WNODE_HEADER Wnode;
			[FieldOffset(48)]
			internal UInt32 BufferSize;
			[FieldOffset(52)]
			internal UInt32 MinimumBuffers;
			[FieldOffset(56)]
			internal UInt32 MaximumBuffers;
			[FieldOffset(60)]
			internal UInt32 MaximumFileSize;
			[FieldOffset(64)]
			internal UInt32 LogFileMode;
			[FieldOffset(68)]
			internal UInt32 FlushTimer;
			[FieldOffset(72)]
			internal UInt32 EnableFlags;
			[FieldOffset(76)]
			internal int AgeLimit;
			[FieldOffset(80)]
			internal UInt32 NumberOfBuffers;
			[FieldOffset(84)]
			internal UInt32 FreeBuffers;
			[FieldOffset(88)]
			internal UInt32 EventsLost;
			[FieldOffset(92)]
			internal UInt32 BuffersWritten;
			[FieldOffset(96)]
			internal UInt32 LogBuffersLost;
			[FieldOffset(100)]
			internal UInt32 RealTimeBuffersLost;
			[FieldOffset(104)]
			internal UInt32 LoggerThreadId;
			[FieldOffset(108)]
			internal UInt32 LogFileNameOffset;
			[FieldOffset(112)]
			internal UInt32 LoggerNameOffset;
		}

		[StructLayout(LayoutKind.Explicit, Size=48)]
		public struct EVENT_TRACE_HEADER
		{
			[FieldOffset(0)]
			public UInt16 Size;
			[FieldOffset(2)]
			public UInt16 FieldTypeFlags;
			[FieldOffset(4)]
			public Byte Type;
			[FieldOffset(5)]
			public Byte Level;
			[FieldOffset(6)]
			public UInt16 Version;
			[FieldOffset(8)]
			public UInt32 ThreadId;
			[FieldOffset(12)]
			public UInt32 ProcessId;
			[FieldOffset(16)]
			public Int64 TimeStamp;
			[FieldOffset(24)]
			public Guid Guid;
			[FieldOffset(40)]
			public UInt64 ProcessorTime;
		}

		/// <summary>
		/// The 16-byte ParentGuid ends at 72, MofData points at the event payload of MofLength
		/// bytes, and the size 88 leaves four bytes after ClientContext.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size=88)]
		public struct EVENT_TRACE
		{
			[FieldOffset(0)]
			public EVENT_TRACE_HEADER Header;
			[FieldOffset(48)]
			public UInt32 InstanceId;
			[FieldOffset(52)]
			public UInt32 ParentInstanceId;
			[FieldOffset(56)]
			public Guid ParentGuid;
			[FieldOffset(72)]
			public unsafe void* MofData;
			[FieldOffset(76)]
			public UInt32 MofLength;
			[FieldOffset(80)]
			public UInt32 ClientContext;
		}

		[StructLayout(LayoutKind.Explicit, Size=48)]
		internal struct WNODE_HEADER
		{
			[FieldOffset(0)]
			internal UInt32 BufferSize;
			[FieldOffset(4)]
			internal UInt32 ProviderId;
			[FieldOffset(8)]
			internal UInt64 HistoricalContext;
			[FieldOffset(16)]
			internal Int64 TimeStamp;
			[FieldOffset(24)]
			internal Guid Guid;
			[FieldOffset(40)]
			internal UInt32 ClientContext;
			[FieldOffset(44)]
			internal UInt32 Flags;
		}

		public delegate void PEVENT_CALLBACK([In] ref EVENT_TRACE pEvent);

		public delegate UInt32 PEVENT_TRACE_BUFFER_CALLBACKW([In] ref EVENT_TRACE_LOGFILE Buffer);

		/// <summary>
		/// Returns 0 on success, which the listener checks, and writes the session handle;
		/// Properties goes in and out as the whole LOGGERINFO so the name buffer travels with it.
		/// </summary>
		[DllImport("advapi32", CharSet=CharSet.Unicode)]
		internal static extern uint StartTrace(
			out UInt64 SessionHandle, [In, MarshalAs(UnmanagedType.LPTStr)] string SessionName, [In, Out] ref EventTraceListener.LOGGERINFO Properties
		);

		/// <summary>
		/// The listener passes Enable 1 with level 1 to turn the provider on, and Enable 0 with
		/// level 0 to turn it off.
		/// </summary>
		[DllImport("advapi32", CharSet=CharSet.Unicode)]
		internal static extern uint EnableTrace(
			[In] UInt32 Enable, [In] UInt32 EnableFlag, [In] UInt32 EnableLevel, [In] ref Guid ControlGuid, [In] UInt64 SessionHandle
		);

		/// <summary>
		/// Returns the consumer handle, or all bits set on failure, which the listener compares
		/// with its invalid handle constant.
		/// </summary>
		[DllImport("advapi32", CharSet=CharSet.Unicode)]
		internal static extern UInt64 OpenTrace([In, Out] ref EVENT_TRACE_LOGFILE Logfile);

		/// <summary>
		/// HandleArray refers to a single handle with HandleCount 1, and the listener passes null
		/// for both time bounds; the call blocks while events arrive, so it runs on the worker
		/// thread.
		/// </summary>
		[DllImport("advapi32", CharSet=CharSet.Unicode)]
		internal static extern unsafe uint ProcessTrace(
			[In] ref UInt64 HandleArray, [In] UInt32 HandleCount, [In] void *StartTime, [In] void *EndTime
		);

		/// <summary>
		/// The listener calls this with handle 0 and the session name to stop a leftover session
		/// before starting, and with the live handle and a null name to stop its own.
		/// </summary>
		[DllImport("advapi32", CharSet=CharSet.Unicode)]
		internal static extern uint ControlTrace(
			[In] UInt64 SessionHandle, [In,MarshalAs(UnmanagedType.LPTStr)] string SessionName, [In, Out] ref EventTraceListener.LOGGERINFO Properties, [In] UInt32 ControlCode
		);

		[DllImport("advapi32", CharSet=CharSet.Unicode)]
		internal static extern uint CloseTrace(
			[In] UInt64 TraceHandle
		);
	}
}
