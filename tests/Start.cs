using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using SkiaSharp;
using Symmetry_You;
using Symmetry_You.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Symmetry_You.Tests
{
    /// <summary>
    /// Runs the app from the start, as a new user on a phone of their own.
    /// </summary>
    public static class Start
    {
        public static void NewUser()
        {
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            Environment.SetEnvironmentVariable("MEDIA_LIBRARY", Directory.CreateTempSubdirectory().FullName);
            LicenseInformation.trial = true;
        }

        /// <summary>
        /// One run of the app with the commands given, a line each; returns what the phone showed.
        /// </summary>
        public static string Run(string commands, params string[] args)
        {
            // A new run is a new process: the app's count starts at zero.
            App._trial = 0;
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Run(args, new StringReader(commands));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public static PhoneApplicationPage Page()
        {
            return (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
        }

        public static T Find<T>(string name)
        {
            return (T)Page().FindName(name);
        }

        /// <summary>
        /// A white JPEG with its stored top-left quarter red and an EXIF orientation tag (none
        /// for 0).
        /// </summary>
        public static string Photo(int orientation, int width = 60, int height = 30)
        {
            using SKBitmap bitmap = new SKBitmap(width, height);
            using (SKCanvas canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawRect(0, 0, width / 2, height / 2, new SKPaint { Color = SKColors.Red });
            }
            byte[] jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray();
            byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'M', (byte)'M', 0, 42,
                0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0, 0 };
            string path = Path.Combine(Environment.GetEnvironmentVariable("MEDIA_LIBRARY"), "photo" + orientation + ".jpg");
            using FileStream file = File.Create(path);
            file.Write(jpeg, 0, 2);
            if (orientation > 0)
                file.Write(exif);
            file.Write(jpeg, 2, jpeg.Length - 2);
            return path;
        }
    }
}
