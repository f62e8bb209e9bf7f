using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Win32
{
	[SuppressUnmanagedCodeSecurity]
	public class Security
	{
		[Flags]
		public enum Token: uint
		{
			AssignPrimary  = 0x0001,
			Duplicate      = 0x0002,
			Impersonate    = 0x0004,
			Query          = 0x0008,
			QuerySource    = 0x0010,
			AdjustPrivileges = 0x0020,
			AdjustGroups   = 0x0040,
			AdjustDefault  = 0x0080,
			AdjustSessionId= 0x0100
		}

		/// <summary>
		/// One LUID_AND_ATTRIBUTES entry: 4 + 8 + 4 = 16. Explicit offsets keep luid at 4, whereas
		/// sequential layout would pad it to 8.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size=16)]
		public struct TOKEN_PRIVILEGES_1
		{
			[FieldOffset(0)]
			public uint privilegeCount;
			[FieldOffset(4)]
			public ulong luid;
			[FieldOffset(12)]
			public uint attributes;
		}

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool AdjustTokenPrivileges(
			[In]nint tokenHandle,
			[In]bool disableAllPrivileges,
			[In]ref TOKEN_PRIVILEGES_1 newState,
			[In]UInt32 bufferLength,
			out TOKEN_PRIVILEGES_1 previousState,
			out uint returnLength);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool LookupPrivilegeValue(
			[In,MarshalAs(UnmanagedType.LPTStr)] string systemName, 
			[In,MarshalAs(UnmanagedType.LPTStr)] string name, 
			out ulong luid);

		[DllImport("advapi32.dll", SetLastError=true)]
		public static extern bool OpenProcessToken(
			[In] nint processHandle,
			uint desiredAccess,
			out nint tokenHandle);

		[DllImport("kernel32.dll", SetLastError=true)]
		public static extern nint GetCurrentProcess();

		[DllImport("kernel32.dll", SetLastError=true)]
		public static extern bool CloseHandle(
			[In] nint handle);

		/// <summary>
		/// Must be called directly after a SetLastError import, before any other such call
		/// overwrites the value.
		/// </summary>
		public static uint GetLastError()
		{
			return (uint)Marshal.GetLastWin32Error();
		}


		/// <summary>
		/// Returns false if the token cannot be opened, the lookup or adjustment fails, or the token
		/// does not hold the privilege. Once the token is opened, its handle is closed on every
		/// path.
		/// </summary>
		public static bool EnablePrivilegeInCurrentProcess(String privilegeName, bool enable)
		{
			nint processHandle = Security.GetCurrentProcess();

			nint tokenHandle;
			// open current process token with adjust privilege and query access right
			if (!Security.OpenProcessToken(processHandle, (uint)(Security.Token.AdjustPrivileges | Security.Token.Query), out tokenHandle))
				return false;

			// get LUID for the privilege
			ulong luid = 0;
			if (!Security.LookupPrivilegeValue(null, privilegeName, out luid))
			{
				Marshal.GetLastWin32Error();

				Security.CloseHandle(tokenHandle);
				return false;
			}


			TOKEN_PRIVILEGES_1 newState = new TOKEN_PRIVILEGES_1();
			TOKEN_PRIVILEGES_1 previousState = new TOKEN_PRIVILEGES_1();

			newState.privilegeCount = 1;
			newState.luid = luid;
			// 2 enables the privilege and 0 disables it.
			newState.attributes = (uint)(enable ? 2 : 0);

			// adjust privileges
			uint returnLength;
			// A success with ERROR_NOT_ALL_ASSIGNED (1300) means the token does not hold the
			// privilege, so nothing was changed.
			if (!Security.AdjustTokenPrivileges(tokenHandle, false, ref newState, (uint)Marshal.SizeOf(typeof(Security.TOKEN_PRIVILEGES_1)),out previousState, out returnLength)
				|| Marshal.GetLastWin32Error() == 1300)
			{
				Marshal.GetLastWin32Error();

				Security.CloseHandle(tokenHandle);
				return false;
			}

			// close handle to process token
			Security.CloseHandle(tokenHandle);
			return true;
		}
	}
}
