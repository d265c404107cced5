/*
 * Wraps a Win32 resource in a loaded module as a read-only UnmanagedMemoryStream over the module's
 * own memory, so nothing is copied. Each constructor finds the resource by string or integer name,
 * loads and locks it, reads its size, and uses that size as both length and capacity. A zero
 * result from FindResource or LoadResource raises a Win32Exception. Dispose frees the loaded
 * handle once, and Exists only probes with FindResource.
 */
using global::System;
using global::System.ComponentModel;
using global::System.IO;
using global::System.Runtime;
using global::System.Runtime.InteropServices;

namespace A
{
	public class NativeResourceStream : UnmanagedMemoryStream
	{
		/// <summary>
		/// Handle from FindResource, needed again by LoadResource and SizeofResource.
		/// </summary>
		private nint resourceInfo;
		/// <summary>
		/// Handle from LoadResource. It stays non-zero until Dispose frees it.
		/// </summary>
		private nint resourceData;
		[DllImport("kernel32", EntryPoint = "FindResource", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern nint FindResource(nint module, string name, int type);
		[DllImport("kernel32", EntryPoint = "FindResource", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern nint FindResource(nint module, string name, string type);
		[DllImport("kernel32", EntryPoint = "FindResource", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern nint FindResource(nint module, int name, int type);
		[DllImport("kernel32", EntryPoint = "LoadResource", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern nint LoadResource(nint module, nint resourceInfo);
		[DllImport("kernel32", EntryPoint = "SizeofResource", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern uint SizeofResource(nint module, nint resourceInfo);
		[DllImport("kernel32", EntryPoint = "LockResource", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern nint LockResource(nint resourceData);
		[DllImport("kernel32", EntryPoint = "FreeResource", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool FreeResource(nint resourceData);
		public unsafe NativeResourceStream(nint module, string name, a type)
		{
			// The type argument is passed as its int value.
			this.resourceInfo = global::A.NativeResourceStream.FindResource(module, name, (int)type);
			if (IntPtrEquality.Compare(this.resourceInfo, global::System.IntPtr.Zero))
			{
				global::A.NativeResourceStream.ThrowLastError();
			}
			this.resourceData = global::A.NativeResourceStream.LoadResource(module, this.resourceInfo);
			if (IntPtrEquality.Compare(this.resourceData, global::System.IntPtr.Zero))
			{
				global::A.NativeResourceStream.ThrowLastError();
			}
			nint pointer = global::A.NativeResourceStream.LockResource(this.resourceData);
			// Size in bytes, used as both stream length and capacity so that reads stop at the end
			// of the resource.
			long size = global::A.NativeResourceStream.SizeofResource(module, this.resourceInfo);
			this.Initialize((byte*)IntPtrToPointer.Convert(pointer), size, size, global::System.IO.FileAccess.Read);
		}
		/// <summary>
		/// Same steps as the string-name constructor, for integer resource identifiers.
		/// </summary>
		public unsafe NativeResourceStream(nint module, int name, a type)
		{
			this.resourceInfo = global::A.NativeResourceStream.FindResource(module, name, (int)type);
			if (IntPtrEquality.Compare(this.resourceInfo, global::System.IntPtr.Zero))
			{
				global::A.NativeResourceStream.ThrowLastError();
			}
			this.resourceData = global::A.NativeResourceStream.LoadResource(module, this.resourceInfo);
			if (IntPtrEquality.Compare(this.resourceData, global::System.IntPtr.Zero))
			{
				global::A.NativeResourceStream.ThrowLastError();
			}
			nint pointer = global::A.NativeResourceStream.LockResource(this.resourceData);
			long size = global::A.NativeResourceStream.SizeofResource(module, this.resourceInfo);
			this.Initialize((byte*)IntPtrToPointer.Convert(pointer), size, size, global::System.IO.FileAccess.Read);
		}
		protected override void Dispose(bool disposing)
		{
			if (IntPtrInequality.Compare(this.resourceData, global::System.IntPtr.Zero))
			{
				global::A.NativeResourceStream.UnlockResource(this.resourceData);
				global::A.NativeResourceStream.FreeResource(this.resourceData);
				// Cleared so that a second Dispose skips the free, while base.Dispose still runs
				// every time.
				this.resourceData = global::System.IntPtr.Zero;
			}
			base.Dispose(disposing);
		}
		public static bool Exists(nint module, string name, a type)
		{
			// True when the resource is found. Nothing is loaded, and a missing resource returns
			// false instead of throwing.
			return IntPtrInequality.Compare(global::A.NativeResourceStream.FindResource(module, name, (int)type), global::System.IntPtr.Zero);
		}
		public static bool Exists(nint module, int name, a type)
		{
			return IntPtrInequality.Compare(global::A.NativeResourceStream.FindResource(module, name, (int)type), global::System.IntPtr.Zero);
		}
		private static void ThrowLastError()
		{
			// The parameterless Win32Exception reads the last Win32 error, which SetLastError on
			// the imports preserves.
			throw new global::System.ComponentModel.Win32Exception();
		}
		private static bool UnlockResource(nint resourceData)
		{
			return true;
		}
	}
}
