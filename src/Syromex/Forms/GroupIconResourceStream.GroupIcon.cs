/*
 * Writes an .ico or .cur file image into this stream from a group resource. Every member image is
 * read into memory first, so entry sizes and offsets are known before the header is written.
 * Afterwards the stream is rewound, so callers read the file from its start.
 */
using System;
using System.IO;

namespace Syromex.Forms
{
    public partial class GroupIconResourceStream
    {
        /// <summary>
        /// 由图标（或光标）组目录生成 .ico（或 .cur）文件：文件头，每个图像一个 16 字节的目录项
        /// （含其在文件中的偏移），然后是按 ID 从各自资源读出的图像。光标资源的前 4 字节是热点，
        /// 写入目录项的 wPlanes/wBitCount 位置。
        /// </summary>
        private unsafe void InitGroupRes(IntPtr hInstance, byte* ptr, int size)
        {
            GRPICONDIR* dir = (GRPICONDIR*)ptr;
            GRPICONDIRENTRY* entries = &dir->idEntries;
            int count = dir->idCount;
            bool cursor = dir->idType == 2;

            byte[][] images = new byte[count][];
            for (int i = 0; i < count; i++)
            {
                using (var image = new ResourceStream(hInstance, entries[i].Id, cursor ? ResType.Cursor : ResType.Icon))
                {
                    images[i] = new byte[image.Length];
                    image.Read(images[i], 0, images[i].Length);
                }
            }

            BinaryWriter writer = new BinaryWriter(this);
            writer.Write(dir->idReserved);
            writer.Write(dir->idType);
            writer.Write(dir->idCount);
            // Image data starts after the 6-byte header and one ICONDIRENTRY per image; with two
            // 16-byte entries, the first image sits at 6 + 32 = 38.
            int offset = 6 + count * sizeof(ICONDIRENTRY);
            for (int i = 0; i < count; i++)
            {
                ICONDIRENTRY entry;
                int skip = 0;
                if (cursor)
                {
                    // 光标组目录项的前 4 字节是 16 位的宽和（两倍的）高。
                    entry.bWidth = entries[i].bWidth;
                    // For example, bytes 0x40 and 0x00 give 64, written as height 32.
                    entry.bHeight = (byte)((entries[i].bColorCount | (entries[i].bReserved << 8)) / 2);
                    entry.bColorCount = 0;
                    entry.bReserved = 0;
                    entry.wPlanes = BitConverter.ToInt16(images[i], 0);
                    entry.wBitCount = BitConverter.ToInt16(images[i], 2);
                    skip = 4;
                }
                else
                {
                    entry.bWidth = entries[i].bWidth;
                    entry.bHeight = entries[i].bHeight;
                    entry.bColorCount = entries[i].bColorCount;
                    entry.bReserved = entries[i].bReserved;
                    entry.wPlanes = entries[i].wPlanes;
                    entry.wBitCount = entries[i].wBitCount;
                }
                // The size counts only the bytes written below, after a cursor's 4 leading bytes
                // are dropped, so each offset matches where its image really lands.
                entry.dwBytesInRes = images[i].Length - skip;
                entry.dwImageOffset = offset;
                offset += entry.dwBytesInRes;

                writer.Write(entry.bWidth);
                writer.Write(entry.bHeight);
                writer.Write(entry.bColorCount);
                writer.Write(entry.bReserved);
                writer.Write(entry.wPlanes);
                writer.Write(entry.wBitCount);
                writer.Write(entry.dwBytesInRes);
                writer.Write(entry.dwImageOffset);
            }
            // Images follow in entry order, the same order in which the offsets were summed.
            for (int i = 0; i < count; i++)
            {
                int skip = cursor ? 4 : 0;
                writer.Write(images[i], skip, images[i].Length - skip);
            }
            writer.Flush();
            // Flush pushes any buffered writer output into this stream before the rewind.
            this.Position = 0;
        }
    }
}
