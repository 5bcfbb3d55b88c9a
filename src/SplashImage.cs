/*
 * Holds a grid of pixel units stored row-major as [Y, X], while the accessors take X first. The
 * constructor sizes the array from Width and Height. OrigWidth carries the width before any
 * padding or pairing, and NumberOfPixels counts units, so after pairing it counts pairs.
 */
namespace SplashEncoder
{
    public class SplashImage
    {
        private IPixelData[,] SplashImagePixels;
        public int Height { get; set; }
        public int NumberOfPixels { get { return Height * Width; } }
        public int OrigWidth { get; set; }
        public int Width { get; set; }

        public SplashImage (int Height, int Width)
        {
            this.Height = Height;
            this.Width = Width;

            SplashImagePixels = new IPixelData[Height, Width];
        }

        public bool Equals(SplashImage Image)
        {
            if(Image is SplashImage Splash)
            {
                // Images match only when all three sizes agree and every unit compares equal
                // through the pixel's own Equals.
                if (Splash.OrigWidth == OrigWidth && Splash.Width == Width && Splash.Height == Height)
                {
                    for (int Y = 0; Y < Height; Y++)
                    {
                        for (int X = 0; X < Width; X++)
                        {
                            if (!Splash.SplashImagePixels[Y, X].Equals(SplashImagePixels[Y, X]))
                                return false;
                        }
                    }
                    return true;
                }
            }

            return false; 
        }

        public IPixelData GetPixel(int X, int Y)
        {
            return SplashImagePixels[Y, X];
        }

        public void SetPixel(int X, int Y, IPixelData Pixel)
        {
            SplashImagePixels[Y, X] = Pixel;
        }
    }
}
