/*
 * Turns a SplashImage into the output file: a marshalled header followed by either raw pixel bytes
 * or a row-by-row run-length stream. At each column, compression chooses among a
 * copy-of-the-row-above command, a repeated-pixel command and batches of literal pixels. If the
 * compressed stream is judged larger than the image, the raw form is written instead, and
 * Inputs.Compression is changed so the header reports it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SplashEncoder
{
    public class RLE2Encoder
    {
        public SplashImage Image;
        public SplashInputs Inputs;
        private List<byte> EncodedPixelData = new List<byte>();

        public RLE2Encoder(SplashImage Image, SplashInputs Inputs)
        {
            this.Image = Image;
            this.Inputs = Inputs;
        }

        public void Execute()
        {
            if (Inputs.Compression == CompressionType.RLE2)
                WriteFile(RunRLECompression());
            else
                WriteFile(CreateUncompressed());
        }

        private List<byte> CompressRow(int Row)
        {
            var Intermediate = new List<byte>();
            var OutputBytes = new List<byte>();

            var Width = Image.Width;
            for (var X = 0; X < Width; )
            {
                int HorizontalCount, VerticalCount;
                // Row 0 has no row above, so only horizontal runs are possible there.
                if (Row != 0)
                {
                    HorizontalCount = GetConsecutivePixelCount(X, Row);
                    VerticalCount = GetSameVerticalPixelCount(X, Row);
                }
                else
                {
                    HorizontalCount = GetConsecutivePixelCount(X, Row);
                    VerticalCount = 0;
                }

                var MaxCount = Math.Max(HorizontalCount, VerticalCount);
                // A tie between the two counts picks the vertical command.
                var IsVertical = MaxCount == VerticalCount;

                // A count of 1 means no run: the pixel joins the pending literal batch, which is
                // flushed at the row end or before the next run.
                if (MaxCount == 1)
                {
                    Intermediate.AddRange(Image.GetPixel(X, Row).ToBytes());

                    if (X == Width - 1)
                    {
                        OutputBytes.AddRange(FormatUncompressedBytesCommand(Intermediate));
                        Intermediate.Clear();
                    }
                }
                else
                {
                    if (Intermediate.Count > 0)
                    {
                        // AddRange copies the batch before Clear empties it; the formatter returns
                        // the same list it was given, so the order of these two steps matters.
                        OutputBytes.AddRange(FormatUncompressedBytesCommand(Intermediate));
                        Intermediate.Clear();
                    }

                    if (IsVertical)
                        OutputBytes.AddRange(FormatSameAsPreviousLineCommand(VerticalCount));
                    else
                        OutputBytes.AddRange(FormatConsecutivePixelsCommand(HorizontalCount, Image.GetPixel(X, Row)));
                }
                X += MaxCount;
            }
            return OutputBytes;
        }

        private List<byte> CreateChainedBytes(int Value)
        {
            var ChainedBytes = new List<byte>();
            // Counts up to 127 take one byte. Larger ones take two, the first flagged with its top
            // bit and carrying bits 8–14; for example 300 (0x012C) becomes 0x81, 0x2C. Only bits
            // 0–14 are kept, so the two-byte form reaches 32767.
            if (Value <= 127)
                ChainedBytes.Add((byte)Value);
            else
            {
                ChainedBytes.Add((byte)((Value & 0x7F00 | 0x8000) >> 8));
                ChainedBytes.Add((byte)(Value & 0xFF));
            }
            return ChainedBytes;
        }

        private List<byte> CreateUncompressed()
        {
            var OutputData = new List<byte>();
            for (int Y = 0; Y < Image.Height; Y++)
            {
                for (int X = 0; X < Image.Width; X++)
                {
                    OutputData.AddRange(Image.GetPixel(X, Y).ToBytes());
                }
            }
            return OutputData;
        }

        /// <summary>
        /// A run is its count, then one pixel's bytes; the count is at least 2, so its first byte
        /// is never 0x00 or 0x01.
        /// </summary>
        private List<byte> FormatConsecutivePixelsCommand(int ConsecutivePixelCount, IPixelData Pixel)
        {
            var Output = new List<byte>();
            Output.AddRange(CreateChainedBytes(ConsecutivePixelCount));
            Output.AddRange(Pixel.ToBytes());
            return Output;
        }

        private List<byte> FormatSameAsPreviousLineCommand(int SameAsPreviousLineCount)
        {
            // Command byte 0x00 marks a copy of that many pixels from the row above.
            var Output = new List<byte> { 0x00 };
            Output.AddRange(CreateChainedBytes(SameAsPreviousLineCount));
            return Output;
        }

        private List<byte> FormatUncompressedBytesCommand(List<byte> Input)
        {
            // The count is in pixel units, using pixel (0,0)'s unit size, and the list is changed
            // in place: three GRB pixels (9 bytes) become 0x01, 0x03 and the 9 bytes.
            Input.InsertRange(0, CreateChainedBytes(Input.Count / Image.GetPixel(0, 0).BytesPerPixelUnit));
            Input.Insert(0, 0x01);
            return Input;
        }

        private int GetConsecutivePixelCount(int Index, int Row)
        {
            var Count = 1;
            // Counts the pixel at Index plus each equal pixel to its right, stopping at the row
            // end, so the result is at least 1.
            while (Index < Image.Width - 1 && Image.GetPixel(Index, Row).Equals(Image.GetPixel(Index + 1, Row)))
            {
                Count++;
                Index++;
            }
            return Count;
        }

        private int GetSameVerticalPixelCount(int Index, int Row)
        {
            var Count = 0;
            // Counts matches against the row above from Index rightward, stopping at the first
            // difference; it returns 0 when the pixel at Index differs.
            while (Index < Image.Width && Image.GetPixel(Index, Row).Equals(Image.GetPixel(Index, Row - 1)))
            {
                Count++;
                Index++;
            }
            return Count;
        }

        private bool IsCompressedImageSmallerThanUncompressed()
        {
            var BytesPerPixelUnit = Image.GetPixel(0, 0).BytesPerPixelUnit;

            if (Inputs.ImageFormat == ImageFormat_TI.GRB)
            {
                // The compressed data is kept unless the encoded byte count, turned into pixel
                // units, exceeds the unit count; for luma/chroma both count pairs.
                if (!(Image.NumberOfPixels < (EncodedPixelData.Count / BytesPerPixelUnit)))
                {
                    return true;
                }
            }
            else
            {
                // For example, 100 units with 360 encoded bytes of 4-byte units gives 90, so
                // compression is kept; 440 bytes gives 110 and it is dropped.
                if (!(Image.NumberOfPixels < (EncodedPixelData.Count / BytesPerPixelUnit)))
                {
                    return true;
                }
            }

            return false;

        }

        private List<byte> RunRLECompression()
        {
            for (int Y = 0; Y < Image.Height; Y++)
            {
                EncodedPixelData.AddRange(CompressRow(Y));
            }

            if (IsCompressedImageSmallerThanUncompressed())
                return EncodedPixelData;
            else
            {
                // Changing Compression here, before WriteFile builds the header, makes the header
                // describe the raw data actually written.
                Inputs.Compression = CompressionType.Uncompressed;
                return CreateUncompressed();
            }

        }

        private void WriteFile(List<byte> OutputData)
        {
            // FileMode.Create overwrites any existing file; the header goes first, then the pixel
            // data.
            using (var OutputFile = new BinaryWriter(File.Open(Inputs.OutputFilePath, FileMode.Create, FileAccess.Write)))
            {
                OutputFile.Write(GetSplashHeader(OutputData));
                OutputFile.Write(OutputData.ToArray());
            }
        }

        private byte[] GetSplashHeader(List<byte> OutputData)
        {
            var Header = new SplashHeader
            {
                Signature = new char[] { 'S', 'p', 'l', 'd' },
                ImageWidth = (UInt16)Image.OrigWidth,
                ImageHeight = (UInt16)Image.Height,
                ByteCount = (UInt32)OutputData.Count,
                ChromaOrder = (byte)Inputs.YCbCrColorOrder,
                Compression = (byte)Inputs.Compression,
                PixelFormat = (byte)Inputs.ImageFormat
            };

            int Size = Marshal.SizeOf(Header);
            byte[] Array = new byte[Size];
            // The header is marshalled into unmanaged memory, copied out as bytes and the memory
            // freed, so the byte layout is whatever the structure's marshalling defines.
            IntPtr Pointer = Marshal.AllocHGlobal(Size);

            Marshal.StructureToPtr(Header, Pointer, true);
            Marshal.Copy(Pointer, Array, 0, Size);
            Marshal.FreeHGlobal(Pointer);

            return Array;
        }

    }
}
