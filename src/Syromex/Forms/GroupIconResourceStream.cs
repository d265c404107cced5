using System.IO;
using System.Runtime.InteropServices;
using System;

namespace Syromex.Forms
{
    /// <summary>
    /// 提供一个流来读取资源中的图标。
    /// </summary>
    public partial class GroupIconResourceStream : MemoryStream
    {
        /// <summary>
        /// 指示资源是否存在
        /// </summary>
        public static bool Exists(IntPtr hInstance, string resName, ResType resType)
        {
            return ResourceStream.Exists(hInstance, resName, resType);
        }

        /// <summary>
        /// 指示资源是否存在
        /// </summary>
        public static bool Exists(IntPtr hInstance, int resId, ResType resType)
        {
            return ResourceStream.Exists(hInstance, resId, resType);
        }

        /// <summary>
        /// 使用指定的资源 ID 读取资源
        /// </summary>
        /// <param name="hInstance">DLL 或 Exe 的实例句柄</param>
        /// <param name="resId">图标的 resId</param>
        /// <param name="resType">图标的类型, <see cref="ResType"/></param>
        public unsafe GroupIconResourceStream(IntPtr hInstance, int resId, ResType resType)
        {
            using (var stream = new ResourceStream(hInstance, resId, resType))
            {
                InitRes(hInstance, stream.PositionPointer, (int)stream.Length, resType);
            }
        }

        /// <summary>
        /// 使用指定的资源名读取资源
        /// </summary>
        /// <param name="hInstance">DLL 或 Exe 的实例句柄</param>
        /// <param name="resName">图标的 resName</param>
        /// <param name="resType">图标的类型, <see cref="ResType"/></param>
        public unsafe GroupIconResourceStream(IntPtr hInstance, string resName, ResType resType)
        {
            using (var stream = new ResourceStream(hInstance, resName, resType))
            {
                InitRes(hInstance, stream.PositionPointer, (int)stream.Length, resType);
            }
        }

        private unsafe void InitRes(IntPtr hInstance, byte* ptr, int size, ResType resType)
        {
            switch (resType)
            {
                case ResType.GroupCursor:
                case ResType.GroupIcon:
                    InitGroupRes(hInstance, ptr, size);
                    break;
                default:
                    {
                        this.SetLength(size);
                        Marshal.Copy((IntPtr)ptr, GetBuffer(), 0, size);
                    }
                    break;
            }
        }

        #region 私有类 Icon

        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct GRPICONDIR
        {
            public short idReserved;// reserved					
            public short idType;// resource type (1 for icons)
            public short idCount;// how many images?
            public GRPICONDIRENTRY idEntries; // the entries for each image
        }

        /// <summary>
        /// GRPICONDIR
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct GRPICONDIRENTRY
        {
            public byte bWidth;// Width, in pixels, of the image
            public byte bHeight;// Height, in pixels, of the image
            public byte bColorCount;// Number of colors in image (0 if >=8bpp)
            public byte bReserved;// Reserved
            public short wPlanes;// Color Planes
            public short wBitCount;// Bits per pixel
            public int dwBytesInRes; // how many bytes in this resource?
            public ushort Id;// the ID
        }

        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct ICONDIR
        {
            public short idReserved; 	// Reserved (must be 0)		
            public short idType;// Resource Type (1 for icons)
            public short idCount;// How many images?
            public ICONDIRENTRY idEntries; // An entry for each image (idCount of 'em) 
        }

        /// <summary>
        /// ICONDIR
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct ICONDIRENTRY
        {
            public Byte bWidth;// Width, in pixels, of the image
            public Byte bHeight;
            public Byte bColorCount;
            public Byte bReserved;
            public Int16 wPlanes;
            public Int16 wBitCount;
            public Int32 dwBytesInRes;
            public Int32 dwImageOffset;
        }

        #endregion

    }
}
