/*
 * End-to-end tests that each draw a small bitmap, save it as PNG and run Program.Main with a
 * user's six arguments. They then check the 15-byte header and the payload bytes for channel
 * order, luma/chroma pair layout, RLE2 block forms and the fall-back to uncompressed output.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace SplashEncoder.Tests
{
    public class SplashEncoderTests
    {
        private static readonly Color White = Color.FromArgb(255, 255, 255);
        private static readonly Color Red = Color.FromArgb(255, 0, 0);

        /// <summary>
        /// Saves a drawn PNG, runs the program on it as a user would and returns the written file.
        /// </summary>
        private static byte[] Encode(int Width, int Height, Func<int, int, Color> PixelAt, params string[] Options)
        {
            var Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Folder);
            var InputPath = Path.Combine(Folder, "in.png");
            var OutputPath = Path.Combine(Folder, "out.spl");
            using (var Input = new Bitmap(Width, Height))
            {
                for (int Y = 0; Y < Height; Y++)
                    for (int X = 0; X < Width; X++)
                        Input.SetPixel(X, Y, PixelAt(X, Y));
                Input.Save(InputPath, System.Drawing.Imaging.ImageFormat.Png);
            }

            Assert.Equal(0, Program.Main(new[] { InputPath, OutputPath }.Concat(Options).ToArray()));
            return File.ReadAllBytes(OutputPath);
        }

        /// <summary>
        /// Gives every pixel of a grid up to 16 wide a distinct colour, so neighbours never form
        /// runs; (1, 0) gives index 1 and colour (1, 254, 7).
        /// </summary>
        private static Color Noise(int X, int Y)
        {
            var Index = Y * 16 + X;
            return Color.FromArgb(Index, 255 - Index, Index * 7 % 256);
        }

        /// <summary>
        /// Header layout is 'Spld', then width and height as 16-bit values at offsets 4 and 6. The
        /// payload length at offset 8 is the file length minus the 15 header bytes, and the chroma
        /// order, compression and pixel format bytes sit at 12 to 14.
        /// </summary>
        private static void AssertHeader(byte[] File, int Width, int Height, int ChromaOrder, int Compression, int PixelFormat)
        {
            Assert.Equal(new byte[] { (byte)'S', (byte)'p', (byte)'l', (byte)'d' }, File.Take(4));
            Assert.Equal(Width, BitConverter.ToUInt16(File, 4));
            Assert.Equal(Height, BitConverter.ToUInt16(File, 6));
            Assert.Equal((uint)(File.Length - 15), BitConverter.ToUInt32(File, 8));
            Assert.Equal(new byte[] { (byte)ChromaOrder, (byte)Compression, (byte)PixelFormat }, File.Skip(12).Take(3));
        }

        [Fact]
        public void ChannelOrderUncompressedWritesHeaderAndPixelsInReverseOrder()
        {
            var Pixel = Color.FromArgb(10, 20, 30);

            var Grb = Encode(2, 1, (X, Y) => Pixel, "GRB", "Uncompressed", "GRB", "YCrCb");
            AssertHeader(Grb, 2, 1, 1, 0, 0);
            // Pixel (10, 20, 30) in GRB order is 20, 10, 30, written reversed as 30, 10, 20; the
            // chroma-order byte is 1 for YCrCb even in GRB format.
            Assert.Equal(new byte[] { 30, 10, 20, 30, 10, 20 }, Grb.Skip(15));

            var Rgb = Encode(2, 1, (X, Y) => Pixel, "GRB", "Uncompressed", "RGB", "YCbCr");
            AssertHeader(Rgb, 2, 1, 0, 0, 0);
            Assert.Equal(new byte[] { 30, 20, 10, 30, 20, 10 }, Rgb.Skip(15));
        }

        [Fact]
        public void ChannelOrderRLE2WritesRunsCopiesAndLiteralBlocks()
        {
            // Row 0: 300 white; row 1: the same as row 0; row 2: red, black, then 298 of (1, 2, 3).
            var File = Encode(300, 3, (X, Y) => Y < 2 ? White : X == 0 ? Red : X == 1 ? Color.Black : Color.FromArgb(1, 2, 3), "GRB", "RLE2", "GRB", "YCbCr");

            AssertHeader(File, 300, 3, 0, 1, 0);
            // 0x81 0x2C is 300 (0x12C with the top bit dropped), a run of white. 0x00 with the
            // same count repeats the row above, and 0x01 2 opens a literal block of red (0, 255,
            // 0) and black. The last run of 298 (0x12A) repeats 3, 1, 2.
            Assert.Equal(new byte[]
            {
                0x81, 0x2C, 255, 255, 255,
                0x00, 0x81, 0x2C,
                0x01, 2, 0, 255, 0, 0, 0, 0,
                0x81, 0x2A, 3, 1, 2
            }, File.Skip(15));
        }

        [Fact]
        public void LumaChromaOddWidthIsPaddedToWholePairsInChromaOrder()
        {
            // White, red, red; the padding repeats the last red. Red gives Y 81, Cb 90, Cr 239.
            var CbFirst = Encode(3, 1, (X, Y) => X == 0 ? White : Red, "YCbCr", "Uncompressed", "GRB", "YCbCr");
            AssertHeader(CbFirst, 3, 1, 0, 0, 1);
            // Each pair is written as second chroma, second Y, first chroma, first Y, with the
            // first chroma taken from the first pixel. White then red thus gives 239, 81, 128,
            // 235.
            Assert.Equal(new byte[] { 239, 81, 128, 235, 239, 81, 90, 81 }, CbFirst.Skip(15));

            var CrFirst = Encode(3, 1, (X, Y) => X == 0 ? White : Red, "YCbCr", "Uncompressed", "GRB", "YCrCb");
            AssertHeader(CrFirst, 3, 1, 1, 0, 1);
            Assert.Equal(new byte[] { 90, 81, 128, 235, 90, 81, 239, 81 }, CrFirst.Skip(15));
        }

        [Fact]
        public void RLE2ThatDoesNotShrinkNoiseIsWrittenUncompressed()
        {
            var File = Encode(4, 4, Noise, "GRB", "RLE2", "GRB", "YCbCr");

            // Sixteen distinct pixels give no runs, so the compression byte reads 0 and the
            // payload is the raw 16 × 3 = 48 bytes.
            AssertHeader(File, 4, 4, 0, 0, 0);
            Assert.Equal(48, File.Length - 15);
        }

        [Fact]
        public void RLE2KeepsLumaChromaDataThatShrinksByLessThanHalf()
        {
            // Row 0 is a literal block of two pairs (10 bytes), row 1 copies it (2 bytes): 12 of 16.
            var File = Encode(4, 2, (X, Y) => Noise(X, 0), "YCbCr", "RLE2", "GRB", "YCbCr");

            AssertHeader(File, 4, 2, 0, 1, 1);
            // Counts here are in pairs: two 4-byte pairs after 0x01 2 make row 0 ten bytes, so row
            // 1's copy starts at 15 + 10 = 25.
            Assert.Equal(new byte[] { 0x01, 2 }, File.Skip(15).Take(2));
            Assert.Equal(new byte[] { 0x00, 2 }, File.Skip(25));
        }

        [Fact]
        public void StartRejectsWrongArgumentCountAndMissingInput()
        {
            var Error = new StringWriter();
            var OldError = Console.Error;
            Console.SetError(Error);
            try
            {
                Assert.Equal(1, Program.Main(new[] { "in.png" }));
                Assert.Contains("Usage", Error.ToString());

                Assert.Equal(1, Program.Main(new[] { "missing.png", "out.spl", "GRB", "RLE2", "GRB", "YCbCr" }));
                Assert.Contains("missing.png", Error.ToString());
            }
            finally
            {
                // Restoring the old writer keeps the capture from reaching other tests.
                Console.SetError(OldError);
            }
        }
    }
}
