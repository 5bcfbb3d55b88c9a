using System;
using System.Runtime.InteropServices;

namespace SplashEncoder
{
    /// <summary>
    /// The 15-byte file header; its declared layout is the file format.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SplashHeader
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] Signature;
        public UInt16 ImageWidth;
        public UInt16 ImageHeight;
        public UInt32 ByteCount;
        public byte ChromaOrder;
        public byte Compression;
        public byte PixelFormat;
    }
}
