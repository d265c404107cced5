namespace A
{
	public partial class ResourceMemoryStream : global::System.IO.MemoryStream
	{
		/// <summary>
		/// Pack = 2 aligns fields on 2-byte boundaries, so this entry is 14 bytes, with
		/// BytesInResource at offset 8 and Id at offset 12.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
		private struct GroupIconDirectoryEntry
		{
			public byte Width;
			public byte Height;
			public byte ColorCount;
			public byte Reserved;
			public short Planes;
			public short BitCount;
			public int BytesInResource;
			public ushort Id;
		}
		/// <summary>
		/// This entry is 16 bytes: the 4-byte ImageOffset at offset 12 takes the place of the
		/// 2-byte Id.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
		private struct IconDirectoryEntry
		{
			public byte Width;
			public byte Height;
			public byte ColorCount;
			public byte Reserved;
			public short Planes;
			public short BitCount;
			public int BytesInResource;
			public int ImageOffset;
		}
		/// <summary>
		/// The three shorts fill 6 bytes, so Entry starts at offset 6 and the struct is 20 bytes
		/// long.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
		private struct GroupIconDirectory
		{
			public short Reserved;
			public short Type;
			public short Count;
			public ResourceMemoryStream.GroupIconDirectoryEntry Entry;
		}
		/// <summary>
		/// The header is the same, and with the 16-byte entry the struct is 22 bytes long.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
		private struct IconDirectory
		{
			public short Reserved;
			public short Type;
			public short Count;
			public ResourceMemoryStream.IconDirectoryEntry Entry;
		}
		public unsafe ResourceMemoryStream(nint module, int name, a type)
		{
			using (global::A.NativeResourceStream resource = new global::A.NativeResourceStream(module, name, type))
			{
				// Load must be finished with the pointer inside the using block, because disposal
				// frees the resource.
				this.Load(module, resource.PositionPointer, (int)resource.Length, type);
			}
		}
		public unsafe ResourceMemoryStream(nint module, string name, a type)
		{
			using (global::A.NativeResourceStream resource = new global::A.NativeResourceStream(module, name, type))
			{
				this.Load(module, resource.PositionPointer, (int)resource.Length, type);
			}
		}
		public static bool Exists(nint module, string name, a type)
		{
			return global::A.NativeResourceStream.Exists(module, name, type);
		}
		public static bool Exists(nint module, int name, a type)
		{
			return global::A.NativeResourceStream.Exists(module, name, type);
		}
		private unsafe void Load(nint module, byte* data, int length, a type)
		{
			if (type == a.g || type == a.h)
			{
				this.I(module, data, length);
				return;
			}
			// SetLength grows the buffer to length while Position stays at 0, so the stream reads
			// from the start. GetBuffer works because the implicit MemoryStream() base constructor
			// leaves the buffer exposable.
			this.SetLength((long)length);
			global::System.Runtime.InteropServices.Marshal.Copy(PointerToIntPtr.Convert((void*)data), base.GetBuffer(), 0, length);
		}
	}
}
