using System.Collections.Generic;

namespace SplashEncoder
{
    /// <summary>
    /// One stored pixel unit: a single pixel in channel order, or a luma/chroma pair.
    /// </summary>
    public interface IPixelData
    {
        int BytesPerPixelUnit { get; }

        bool Equals(IPixelData PixelData);

        List<byte> ToBytes();
    }
}
