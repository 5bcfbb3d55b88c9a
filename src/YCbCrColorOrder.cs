namespace SplashEncoder
{
    /// <summary>
    /// The header's chroma order byte.
    /// </summary>
    public enum YCbCrColorOrder
    {
        YCbCr,
        YCrCb
    }
}
