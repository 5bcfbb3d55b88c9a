namespace SplashEncoder
{
    /// <summary>
    /// The header's compression byte.
    /// </summary>
    public enum CompressionType
    {
        Uncompressed,
        RLE2
    }
}
