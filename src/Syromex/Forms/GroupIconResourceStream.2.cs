using System;
using System.IO;
using System.Runtime.InteropServices;
using ResourceStream = A.NativeResourceStream;

namespace Syromex.Forms
{
    public partial class GroupIconResourceStream
    {
        /// <summary>
        /// 由组图标资源生成 .ico 文件：ICONDIR 头、每个图像的 ICONDIRENTRY，然后是各图像数据
        /// （按 GRPICONDIRENTRY.Id 读取的图标资源）。
        /// </summary>
        private unsafe void InitGroupRes(IntPtr hInstance, byte* ptr, int size)
        {
            GRPICONDIR* dir = (GRPICONDIR*)ptr;
            int count = dir->idCount;
            GRPICONDIRENTRY* entries = &dir->idEntries;
            int headerSize = 6 + count * Marshal.SizeOf(typeof(ICONDIRENTRY));

            BinaryWriter writer = new BinaryWriter(this);
            writer.Write(dir->idReserved);
            writer.Write(dir->idType);
            writer.Write((short)count);
            int offset = headerSize;
            for (int i = 0; i < count; i++)
            {
                GRPICONDIRENTRY entry = entries[i];
                writer.Write(entry.bWidth);
                writer.Write(entry.bHeight);
                writer.Write(entry.bColorCount);
                writer.Write(entry.bReserved);
                writer.Write(entry.wPlanes);
                writer.Write(entry.wBitCount);
                writer.Write(entry.dwBytesInRes);
                writer.Write(offset);
                offset += entry.dwBytesInRes;
            }
            for (int i = 0; i < count; i++)
            {
                ResType imageType = dir->idType == 2 ? ResType.Cursor : ResType.Icon;
                using (ResourceStream image = new ResourceStream(hInstance, entries[i].Id, imageType))
                {
                    image.CopyTo(this);
                }
            }
            writer.Flush();
            this.Position = 0;
        }
    }
}
