namespace SplashEncoder
{
    /// <summary>
    /// The header's pixel format byte.
    /// </summary>
    public enum ImageFormat_TI
    {
        GRB,
        YCbCr
    }
}
