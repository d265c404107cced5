/*
 * Detects the Windows version and processor architecture once, in the static constructor, and
 * publishes them as readonly static fields. GetOSVersion maps Environment.OSVersion's platform and
 * version numbers to a CPI value, calling GetVersionEx only for NT 5.x beyond 5.1. The XP, Vista
 * and Seven flags compare against that value, so they depend on CPI's member order. IsWow64 is
 * derived from Architecture and the process's pointer size.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using A;

namespace renmeRen
{
	/// <summary>
	/// System information util class.
	/// </summary>
	public static class SystemInfo
	{
		const short VER_NT_WORKSTATION = 0x0000001;

		const short ProcessorArchitectureIntel = 0;
		const short ProcessorArchitectureIA64 = 6;
		const short ProcessorArchitectureAmd64 = 9;
		const int ProcessorArchitectureUnknown = 0xFFFF;
		/// <summary>
		/// Keeps CPI's default value when GetOSVersion returns without assigning: an unlisted Win9x
		/// minor version or a platform other than Win32Windows and Win32NT.
		/// </summary>
		public readonly static CPI OS;
		public readonly static bool XPOrLater;
		public readonly static bool VistaOrLater;
		public readonly static bool SevenOrLater;
		public readonly static UPI Architecture;
		public readonly static bool IsWow64;
		/// <summary>
		/// True when the system's default character size exceeds one byte.
		/// </summary>
		public readonly static bool Unicode = System.Runtime.InteropServices.Marshal.SystemDefaultCharSize > 1;

		[DllImport("kernel32.dll")]
		internal static extern void GetNativeSystemInfo(ref WSI lpSystemInfo);

		[DllImport("kernel32", SetLastError = true)]
		private static extern bool GetVersionEx(ref SystemInfo.OSVersionInfo lpVersionInformation);

		static SystemInfo()
		{
			GetOSVersion(ref OS);
			XPOrLater = OS >= CPI.WinXP;
			VistaOrLater = OS >= CPI.Win2008;
			SevenOrLater = OS >= CPI.Win2008r2;

			// Because && short-circuits, IsX64OS and its GetNativeSystemInfo call run only when
			// XPOrLater is true.
			if (XPOrLater && IsX64OS())
			{
				Architecture = UPI.X64;
			}
			else
			{
				Architecture = UPI.X86;
			}

			// Example: on an X64 system, a process with 4-byte pointers gets true, and one with
			// 8-byte pointers gets false.
			IsWow64 = Architecture == UPI.X64 && Marshal.SizeOf(typeof(IntPtr)) <= 4;
		}

		/// <summary>
		/// To test whether current machine is X64 machine or not.
		/// </summary>
		/// <returns></returns>
		public static bool IsX64OS()
		{
			WSI sysInfo = new WSI();
			GetNativeSystemInfo(ref sysInfo);
			bool isX64 = false;

			// Only the IA64 (6) and AMD64 (9) constants give true; Intel (0), unknown (0xFFFF) and
			// any other value give false.
			if (sysInfo.I == ProcessorArchitectureIA64 || sysInfo.I == ProcessorArchitectureAmd64)
			{
				isX64 = true;
			}
			else 
			{
				isX64 = false;
			}

			return isX64;
		}

		/// <summary>
		/// 判断当前程序是否有管理员权限。
		/// </summary>
		public static bool Administered
		{
			get
			{
				// The current identity is queried again on every read; nothing is cached.
				WindowsIdentity identity = WindowsIdentity.GetCurrent();
				WindowsPrincipal principal = new WindowsPrincipal(identity);
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}

		private static void GetOSVersion(ref CPI OS)
		{
			OperatingSystem osv = System.Environment.OSVersion;
			System.PlatformID pid = osv.Platform;

			switch (pid)
			{
				case System.PlatformID.Win32Windows:
					int minor = osv.Version.Minor;
					switch (minor)
					{
						case 0:
							OS = CPI.Win95;
							return;
						case 10:
							OS = CPI.Win98;
							return;
						case 90:
							OS = CPI.WinMe;
							return;
					}
					return;
				case System.PlatformID.Win32NT:
					int major = osv.Version.Major;
					switch (major)
					{
						case 3:
							OS = CPI.WinNT351;
							return;
						case 4:
							OS = CPI.WinNT4;
							return;
						// NT 5.0 and 5.1 map directly; other 5.x minors, such as 5.2, fall through
						// to GetVersionEx, where ProductType tells the workstation value (1) from
						// the rest.
						case 5:
							int minor5 = osv.Version.Minor;
							switch (minor5)
							{
								case 0:
									OS = CPI.Win2k;
									return;
								case 1:
									OS = CPI.WinXP;
									return;
							}
							{
								SystemInfo.OSVersionInfo v = default(SystemInfo.OSVersionInfo);
								// GetVersionEx reads Size to learn which structure it was given,
								// so it must hold the marshaled size before the call.
								v.Size = (uint)Marshal.SizeOf(v);
								SystemInfo.GetVersionEx(ref v);
								if (v.ProductType != VER_NT_WORKSTATION)
								{
									OS = CPI.Win2003;
								}
								else
								{
									OS = CPI.WinXP;
								}
							}
							return;
						// Minors 0 to 4 map to fixed values, so version 6.2 gives Win8; any other
						// 6.x minor gives WinNewer, as does any major above 6 except 10.
						case 6:
							int minor2 = osv.Version.Minor;
							switch (minor2)
							{
								case 0:
									OS = CPI.Win2008;
									return;
								case 1:
									OS = CPI.Win2008r2;
									return;
								case 2:
									OS = CPI.Win8;
									return;
								case 3:
									OS = CPI.Win81;
									return;
								case 4:
									OS = CPI.Win10;
									return;
							}
							OS = CPI.WinNewer;
							return;
						case 10:
							OS = CPI.Win10;
							return;
						default:
							OS = CPI.WinNewer;
							return;
					}
				default:
					return;
			}
		}

		/// <summary>
		/// The fields are laid out in sequence to match the native structure GetVersionEx fills,
		/// with CSDVersion as a fixed 128-character inline buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct OSVersionInfo
		{
			public uint Size;
			public uint MajorVersion;
			public uint MinorVersion;
			public uint BuildNumber;
			public uint PlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string CSDVersion;
			public ushort ServicePackMajor;
			public ushort ServicePackMinor;
			public ushort SuiteMask;
			public byte ProductType;
			public byte Reserved;
		}
	}
}
