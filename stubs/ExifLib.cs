// Replacement of ExifLib: reads a JPEG's stored size (with SkiaSharp) and its EXIF orientation tag.
using System.IO;
using SkiaSharp;

namespace ExifLib
{
    /// <summary>
    /// By the EXIF tag's number; any other number, or none, is Undefined.
    /// </summary>
    public enum ExifOrientation { TopLeft = 1, BottomRight = 3, TopRight = 6, BottomLeft = 8, Undefined = 9 }

    public class JpegInfo
    {
        public int Width;
        public int Height;
        public ExifOrientation Orientation = ExifOrientation.Undefined;
    }

    public static class ExifReader
    {
        /// <summary>
        /// Reads from the stream's current position to its end.
        /// </summary>
        public static JpegInfo ReadJpeg(Stream FileStream, string FileName)
        {
            MemoryStream buffer = new MemoryStream();
            FileStream.CopyTo(buffer);
            byte[] data = buffer.ToArray();
            JpegInfo info = new JpegInfo();
            using (SKCodec codec = SKCodec.Create(new SKMemoryStream(data)))
            {
                info.Width = codec.Info.Width;
                info.Height = codec.Info.Height;
            }
            // The segments before the image data; APP1 "Exif" holds a TIFF header and IFD0.
            for (int i = 2; i + 10 < data.Length && data[i] == 0xFF && data[i + 1] != 0xDA; i += 2 + (data[i + 2] << 8 | data[i + 3]))
            {
                if (data[i + 1] != 0xE1 || data[i + 4] != 'E' || data[i + 5] != 'x' || data[i + 6] != 'i' || data[i + 7] != 'f')
                    continue;
                int tiff = i + 10;
                bool intel = data[tiff] == 'I';
                int ifd = tiff + Read(data, tiff + 4, 4, intel);
                for (int n = 0, count = Read(data, ifd, 2, intel); n < count; n++)
                {
                    int entry = ifd + 2 + 12 * n;
                    int value = Read(data, entry + 8, 2, intel);
                    if (Read(data, entry, 2, intel) == 0x0112 && (value == 1 || value == 3 || value == 6 || value == 8))
                        info.Orientation = (ExifOrientation)value;
                }
            }
            return info;
        }

        private static int Read(byte[] data, int offset, int length, bool intel)
        {
            int value = 0;
            for (int i = 0; i < length; i++)
                value |= data[offset + i] << 8 * (intel ? i : length - 1 - i);
            return value;
        }
    }
}
