/*
 * Declares the calls that map a process id to its session and read that session's user and domain
 * names; GetInfoFromProcessId queries both names, then frees each returned buffer with
 * WTSFreeMemory.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ETW
{
	[SuppressUnmanagedCodeSecurity]
	public class WTS
	{
		public const UInt32 WTS_CURRENT_SERVER = 0;

		public const UInt32 WTS_CURRENT_SESSION = UInt32.MaxValue;

		[DllImport("kernel32", SetLastError=true)]
		public static extern Boolean ProcessIdToSessionId(
			[In] UInt32 dwProcessId, out UInt32 pSessionId
		);

		[DllImport("wtsapi32", CharSet=CharSet.Unicode, SetLastError=true)]
		public static extern Boolean WTSQuerySessionInformation(
			[In] UInt32 hServer, [In] UInt32 SessionId, [In] WTS_INFO_CLASS WTSInfoClass, out String ppBuffer, out UInt32 pBytesReturned
		);

		[DllImport("wtsapi32")]
		public static extern void WTSFreeMemory(
			[In,MarshalAs(UnmanagedType.LPTStr)] String pMemory
		);

		/// <summary>
		/// Values count from 0 in declaration order and are passed as the native class, so
		/// WTSUserName is 5 and WTSDomainName is 7; reordering members changes them.
		/// </summary>
		public enum WTS_INFO_CLASS
		{
			WTSInitialProgram,
			WTSApplicationName,
			WTSWorkingDirectory,
			WTSOEMId,
			WTSSessionId,
			WTSUserName,
			WTSWinStationName,
			WTSDomainName,
			WTSConnectState,
			WTSClientBuildNumber,
			WTSClientName,
			WTSClientDirectory,
			WTSClientProductId,
			WTSClientHardwareId,
			WTSClientAddress,
			WTSClientDisplay,
			WTSClientProtocolType
		}
	}
}
