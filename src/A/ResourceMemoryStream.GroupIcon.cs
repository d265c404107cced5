namespace A
{
	public partial class ResourceMemoryStream
	{
		/// <summary>
		/// Builds an icon file from a group directory: the header, one 16-byte entry per image with
		/// its offset in the file, then each image read from its own icon resource by ID.
		/// </summary>
		private unsafe void I(nint module, byte* data, int length)
		{
			ResourceMemoryStream.GroupIconDirectory* group = (ResourceMemoryStream.GroupIconDirectory*)data;
			int count = group->Count;
			ResourceMemoryStream.GroupIconDirectoryEntry* entries = &group->Entry;
			global::System.IO.BinaryWriter writer = new global::System.IO.BinaryWriter(this);
			writer.Write(group->Reserved);
			writer.Write(group->Type);
			writer.Write(group->Count);
			int offset = 6 + count * sizeof(ResourceMemoryStream.IconDirectoryEntry);
			for (int i = 0; i < count; i++)
			{
				writer.Write(entries[i].Width);
				writer.Write(entries[i].Height);
				writer.Write(entries[i].ColorCount);
				writer.Write(entries[i].Reserved);
				writer.Write(entries[i].Planes);
				writer.Write(entries[i].BitCount);
				writer.Write(entries[i].BytesInResource);
				writer.Write(offset);
				offset += entries[i].BytesInResource;
			}
			for (int i = 0; i < count; i++)
			{
				using (global::A.NativeResourceStream image = new global::A.NativeResourceStream(module, entries[i].Id, a.d))
				{
					image.CopyTo(this);
				}
			}
			writer.Flush();
			this.Position = 0L;
		}
	}
}
