/*
 * Holds one two-pixel unit of two luma bytes with shared blue- and red-difference chroma,
 * serialized as 4 bytes; equality compares the four values and ignores ColorOrder.
 */
using System.Collections.Generic;

namespace SplashEncoder
{
    public class YCbCrPixelData : IPixelData
    {
        public int BytesPerPixelUnit { get { return 4; } }
        public byte Cb { get; set; }
        public YCbCrColorOrder ColorOrder { get; set; }
        public byte Cr { get; set; }
        public byte Y1 { get; set; }
        public byte Y2 { get; set; }
    
        /// <summary>
        /// Used with object initializers, as the converter does.
        /// </summary>
        public YCbCrPixelData() { }

        public YCbCrPixelData(byte Y1, byte Cb, byte Y2, byte Cr)
        {
            this.Y1 = Y1;
            this.Cb = Cb;
            this.Y2 = Y2;
            this.Cr = Cr;
        }


        public bool Equals(IPixelData PixelData)
        {
            if (PixelData is YCbCrPixelData Pixel)
                return Pixel.Y1 == Y1 && Pixel.Cb == Cb && Pixel.Y2 == Y2 && Pixel.Cr == Cr;
            else return false;
        }

        public List<byte> ToBytes()
        {
            // YCbCr order writes Cr, Y2, Cb, Y1; YCrCb and any other value write Cb, Y2, Cr, Y1.
            switch (ColorOrder)
            {
                case YCbCrColorOrder.YCbCr:
                    return new List<byte> { Cr, Y2, Cb, Y1 };
                case YCbCrColorOrder.YCrCb:
                default:
                    return new List<byte> { Cb, Y2, Cr, Y1 };
            }
        }
    }
}
