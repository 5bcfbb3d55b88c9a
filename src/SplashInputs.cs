/*
 * Carries the file paths and format choices; the encoder sets Compression to Uncompressed when
 * run-length output would be larger.
 */
namespace SplashEncoder
{
    public class SplashInputs
    {
        public string InputFilePath { get; set; }
        public string OutputFilePath { get; set; }
        public CompressionType Compression { get; set; }
        public GRBColorOrder GRBColorOrder { get; set; }
        public ImageFormat_TI ImageFormat { get; set; }
        public YCbCrColorOrder YCbCrColorOrder { get; set; }
    }
}
