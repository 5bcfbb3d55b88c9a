/*
 * Command-line entry point that needs exactly six arguments and parses the last four into options.
 * It runs ColorSpaceConverter on those options, then passes the converter's Output and the same
 * options to RLE2Encoder, which is called whatever compression was chosen. Any exception ends with
 * its message on standard error and exit code 1.
 */
using System;

namespace SplashEncoder
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.Error.WriteLine("Usage: SplashEncoder.exe <input image> <output file> <GRB|YCbCr> <Uncompressed|RLE2> <GRB|RGB> <YCbCr|YCrCb>");
                return 1;
            }

            try
            {
                // Enum.Parse is case-sensitive here and throws on an unknown name, so a misspelt
                // option ends in the catch below.
                var Inputs = new SplashInputs
                {
                    InputFilePath = args[0],
                    OutputFilePath = args[1],
                    ImageFormat = (ImageFormat_TI)Enum.Parse(typeof(ImageFormat_TI), args[2]),
                    Compression = (CompressionType)Enum.Parse(typeof(CompressionType), args[3]),
                    GRBColorOrder = (GRBColorOrder)Enum.Parse(typeof(GRBColorOrder), args[4]),
                    YCbCrColorOrder = (YCbCrColorOrder)Enum.Parse(typeof(YCbCrColorOrder), args[5])
                };

                var Converter = new ColorSpaceConverter(Inputs);
                Converter.Execute();
                new RLE2Encoder(Converter.Output, Inputs).Execute();
                return 0;
            }
            catch (Exception Error)
            {
                Console.Error.WriteLine(Error.Message);
                return 1;
            }
        }
    }
}
