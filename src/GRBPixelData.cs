/*
 * Holds one pixel's green, red and blue bytes as a 3-byte unit; equality compares only the
 * channels, and ToBytes emits them in an order set by ColorOrder.
 */
using System.Collections.Generic;

namespace SplashEncoder
{
    public class GRBPixelData : IPixelData
    {
        public int BytesPerPixelUnit { get { return 3; } }
        public byte B { get; set; }
        public GRBColorOrder ColorOrder { get; set; }
        public byte G { get; set; }
        public byte R { get; set; }

        public GRBPixelData(byte G, byte R, byte B)
        {
            this.G = G;
            this.R = R;
            this.B = B;
        }

        public bool Equals(IPixelData PixelData)
        {
            if (PixelData is GRBPixelData Pixel)
                return Pixel.R == R && Pixel.G == G && Pixel.B == B;
            else return false;
        }

        public List<byte> ToBytes()
        {
            // GRB order writes B, R, G; every other order writes B, G, R.
            if(ColorOrder == GRBColorOrder.GRB)
                return new List<byte> { B, R, G };
            else
                return new List<byte> { B, G, R };
        }

    }
}
