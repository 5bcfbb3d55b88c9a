/*
 * Loads an image file into a SplashImage of GRB pixels. When the luma/chroma format is chosen, it
 * converts each pixel and then merges neighbouring pixels into two-pixel units. Each stage
 * replaces Output with a new image, so Output is only complete after Execute returns. OrigWidth is
 * carried across every replacement so the unpadded width survives.
 */
using System.Drawing;

namespace SplashEncoder
{
    public class ColorSpaceConverter
    {
        public SplashInputs Input { get; }
        public SplashImage Output { get; private set; }

        public ColorSpaceConverter(SplashInputs Input)
        {
            this.Input = Input;
        }

        /// <summary>
        /// Conversion pads an odd width before pairing halves it, so pairing always finds a
        /// right-hand neighbour; for the GRB format Output stays as loaded.
        /// </summary>
        public void Execute()
        {
            LoadImage();

            if (Input.ImageFormat == ImageFormat_TI.YCbCr)
            {
                ConvertRGBToYCbCr();
                CreatePixelPairs();
            }
        }

        public void LoadImage()
        {
            using (var InputFile = (Bitmap)Image.FromFile(Input.InputFilePath))
            {
                LoadGRBPixelData(InputFile, Input.GRBColorOrder);
            }
        }

        private void ConvertRGBToYCbCr()
        {
            // Width 5, for example, becomes 6 while OrigWidth stays 5, so every pixel has a
            // partner.
            if (Output.Width % 2 == 1)
                DuplicateLastColumn();

            for(int Y = 0; Y < Output.Height; Y++)
            {
                for (int X = 0; X < Output.Width; X++)
                {
                    var Pixel = (GRBPixelData)Output.GetPixel(X, Y);

                    // Coefficients are scaled by 256, and addition binds tighter than the shift,
                    // so the whole sum is divided by 256 before the offset is added. White
                    // (255,255,255) gives 220*255>>8 = 219, plus 16 = 235; black gives 16.
                    var Y1 = (byte)(16 + (66 * Pixel.R + 129 * Pixel.G + 25 * Pixel.B >> 8));
                    var Y2 = (byte)(16 + (66 * Pixel.R + 129 * Pixel.G + 25 * Pixel.B >> 8));
                    // The chroma coefficients sum to zero, so any grey pixel lands on 128; for
                    // pure red, 112*255>>8 = 111 gives Cr 239.
                    var Cr = (byte)(128 + (112 * Pixel.R -94 * Pixel.G - 18 * Pixel.B >> 8));
                    var Cb = (byte)(128 + (-38 * Pixel.R - 74 * Pixel.G + 112 * Pixel.B >> 8));

                    var YCbCrPixel = new YCbCrPixelData
                    {
                        Y1 = Y1,
                        Y2 = Y2,
                        Cr = Cr,
                        Cb = Cb,
                        ColorOrder = Input.YCbCrColorOrder
                    };

                    Output.SetPixel(X, Y, YCbCrPixel);
                }
            }
        }

        private void CreatePixelPairs()
        {
            var intermediateImage = Output;
            // Width is even after padding, so Width / 2 loses no column; six pixels become three
            // units.
            Output = new SplashImage(intermediateImage.Height, intermediateImage.Width / 2);
            Output.OrigWidth = intermediateImage.OrigWidth;

            for (int Y = 0; Y < intermediateImage.Height; Y++)
            {
                for (int X = 0; X < intermediateImage.Width; X += 2)
                {
                    var PixelOne = (YCbCrPixelData)intermediateImage.GetPixel(X, Y);
                    var PixelTwo = (YCbCrPixelData)intermediateImage.GetPixel(X + 1, Y);
                    var DestPixel = new YCbCrPixelData
                    {
                        ColorOrder = this.Input.YCbCrColorOrder,
                        Y1 = PixelOne.Y1,
                        Y2 = PixelTwo.Y2,
                    };

                    // Each unit keeps the first pixel's Y1 and the second's Y2; which pixel
                    // supplies each chroma value depends on the chosen order.
                    if(DestPixel.ColorOrder == YCbCrColorOrder.YCbCr)
                    {
                        DestPixel.Cb = PixelOne.Cb;
                        DestPixel.Cr = PixelTwo.Cr;
                    }
                    else
                    {
                        DestPixel.Cb = PixelTwo.Cb;
                        DestPixel.Cr = PixelOne.Cr;
                    }

                    Output.SetPixel(X / 2, Y, DestPixel);
                }
            }
        }

        private void DuplicateLastColumn()
        {
            // The copy is one column wider; the old columns are copied first, then each row's new
            // last column repeats its left neighbour.
            var ImageCopy = new SplashImage(Output.Height, Output.Width+1);

            for (int Y = 0; Y < Output.Height; Y++)
            {
                for (int X = 0; X < Output.Width; X++)
                {
                    ImageCopy.SetPixel(X, Y, Output.GetPixel(X, Y));
                }
            }
            for (int Y = 0; Y < ImageCopy.Height; Y++)
            {
                ImageCopy.SetPixel(ImageCopy.Width - 1, Y, ImageCopy.GetPixel(ImageCopy.Width - 2, Y));
            }

            ImageCopy.OrigWidth = Output.Width;
            Output = ImageCopy;
        }

        private unsafe void LoadGRBPixelData(Bitmap InputBitmap, GRBColorOrder ColorOrder)
        {
            var Width = InputBitmap.Width;
            var Height = InputBitmap.Height;

            Output = new SplashImage(Height, Width);
            Output.OrigWidth = Width;

            // Locking as 32bpp RGB gives four bytes per pixel, which is why the pointer advances
            // by 4; reading them as an int and passing it to Color.FromArgb splits out the
            // channels.
            var InputData = InputBitmap.LockBits(new Rectangle(0, 0, Width, Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            var DataPointer = (byte*)InputData.Scan0;

            for (int Y = 0; Y < Height; Y++)
            {
                for (int X = 0; X < Width; X++)
                {
                    var CurrentPixel = System.Drawing.Color.FromArgb(*(int*)DataPointer);

                    // The constructor takes green first; ColorOrder later decides the byte order
                    // ToBytes writes.
                    var Pixel = new GRBPixelData(CurrentPixel.G, CurrentPixel.R, CurrentPixel.B);
                    Pixel.ColorOrder = ColorOrder;

                    Output.SetPixel(X, Y, Pixel);

                    DataPointer += 4;
                }
            }

            InputBitmap.UnlockBits(InputData);
        }
    }
}
