// Stand-in of the phone's imaging (System.Windows.Media.Imaging, Microsoft.Phone.PictureDecoder):
// decodes and encodes with SkiaSharp; pixels are ARGB ints as on the phone. The renderer is not
// rebuilt, so a bitmap of a page is blank.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// BitmapSource holds one int per pixel, row by row, which Set copies from a SkiaSharp bitmap.
    /// WriteableBitmap, SaveJpeg and PictureDecoder rebuild a SkiaSharp bitmap from those ints
    /// through Skia.From, and Skia.Scaled resamples it to exactly the size asked for.
    /// </summary>
    public class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        /// <summary>
        /// Decodes from the stream's current position.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            MemoryStream data = new MemoryStream();
            streamSource.CopyTo(data);
            using (SKCodec codec = SKCodec.Create(new SKMemoryStream(data.ToArray())))
            {
                if (codec == null)
                    throw new ArgumentException("The stream holds no picture that can be decoded.");
                using (SKBitmap bitmap = SKBitmap.Decode(codec, Skia.Info(codec.Info.Width, codec.Info.Height)))
                {
                    Set(bitmap);
                }
            }
        }

        internal void Set(SKBitmap bitmap)
        {
            PixelWidth = bitmap.Width;
            PixelHeight = bitmap.Height;
            pixels = new int[PixelWidth * PixelHeight];
            Marshal.Copy(bitmap.GetPixels(), pixels, 0, pixels.Length);
        }
    }

    public class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            using (SKBitmap bitmap = Skia.From(source))
            {
                Set(bitmap);
            }
        }

        internal WriteableBitmap(SKBitmap bitmap)
        {
            Set(bitmap);
        }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            using (SKBitmap bitmap = new SKBitmap(Skia.Info(pixelWidth, pixelHeight)))
            {
                bitmap.Erase(SKColors.Empty);
                Set(bitmap);
            }
        }

        /// <summary>
        /// A picture of the element as shown; with no renderer, a blank page-sized bitmap.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform) : this(480, 800)
        {
        }

        public int[] Pixels { get { return pixels; } }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (SKBitmap scaled = Skia.Scaled(bitmap, targetWidth, targetHeight))
            {
                scaled.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
            }
        }
    }

    internal static class Skia
    {
        internal static SKImageInfo Info(int width, int height)
        {
            // Unpremultiplied BGRA bytes, read as ints on a little-endian machine, give
            // unpremultiplied ARGB. Silverlight's Pixels are premultiplied, so partly transparent
            // pixels differ from the phone's.
            return new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
        }

        internal static SKBitmap From(BitmapSource source)
        {
            SKBitmap bitmap = new SKBitmap(Info(source.PixelWidth, source.PixelHeight));
            Marshal.Copy(source.pixels, 0, bitmap.GetPixels(), source.pixels.Length);
            return bitmap;
        }

        internal static SKBitmap Scaled(BitmapSource source, int width, int height)
        {
            using (SKBitmap bitmap = From(source))
            {
                return bitmap.Resize(Info(width, height), new SKSamplingOptions(SKFilterMode.Linear));
            }
        }
    }
}

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        /// <summary>
        /// Decodes from the stream's current position, scaled to the size given.
        /// </summary>
        public static WriteableBitmap DecodeJpeg(Stream source, int maxPixelWidth, int maxPixelHeight)
        {
            BitmapImage image = new BitmapImage();
            image.SetSource(source);
            using (SKBitmap scaled = Skia.Scaled(image, maxPixelWidth, maxPixelHeight))
            {
                return new WriteableBitmap(scaled);
            }
        }
    }
}
