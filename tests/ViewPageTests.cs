/*
 * Opens ViewPage through the camera tile with a photo made by Start.Photo, then checks the loaded
 * bitmap, the placement of the two halves, gestures that mirror from one half to the other, the
 * half switch and saving. OpenView runs extra commands in the same run as the opening. Assertions
 * read the page's named images and transforms after Run returns.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;
using Stubs;
using Xunit;
using static Symmetry_You.Tests.Start;

namespace Symmetry_You.Tests
{
    public class ViewPageTests
    {
        private static string OpenView(string commands = "", int orientation = 1)
        {
            NewUser();
            return Run("tap image1\nphoto " + Photo(orientation) + "\n" + commands);
        }

        [Theory]
        [InlineData(1, 1600, 0, 0)]
        [InlineData(6, 400, 1, 0)]
        [InlineData(3, 1600, 1, 1)]
        [InlineData(8, 400, 0, 1)]
        public void PhotoIsTurnedUprightByItsOrientation(int orientation, int width, int markedRight, int markedBottom)
        {
            OpenView(orientation: orientation);
            WriteableBitmap picture = (WriteableBitmap)Find<Image>("image1").Source;

            Assert.Equal((width, 800), (picture.PixelWidth, picture.PixelHeight));
            for (int right = 0; right < 2; right++)
            {
                for (int bottom = 0; bottom < 2; bottom++)
                {
                    // Samples the centre of each quarter: x is width/4 or 3·width/4, and y is 200
                    // or 600 in an 800-high picture, indexed row by row.
                    int pixel = picture.Pixels[width / 4 + right * width / 2 + (200 + bottom * 400) * width];
                    // Pixels are ARGB ints, so the low byte is blue: near 0 for red and 0xFF for
                    // white.
                    bool red = (pixel & 0xFF) < 0x80;
                    Assert.Equal(right == markedRight && bottom == markedBottom, red);
                }
            }
        }

        [Fact]
        public void FirstVisitShowsBothHalvesApartAndImage2Mirrored()
        {
            string output = OpenView("show image2");
            CompositeTransform transform1 = Find<CompositeTransform>("compositeTransform1");

            Assert.Contains("page: ViewPage" + Environment.NewLine + "message: Premium solution: " + AppResources.Message3, output);
            Assert.Matches("image2: Image .*Width=1600 Height=800 .*TranslateX=-376\\.47.*Projection=\\(PlaneProjection RotationY=180\\)", output);
            // 1600 / 4.25 ≈ 376.47 pushes image1 right, and image2 sits at the same distance to
            // the left.
            Assert.Equal(1600 / 4.25, transform1.TranslateX);
            Assert.Equal(0, ((PlaneProjection)Find<Image>("image1").Projection).RotationY);
            // Opening the view stores the version, so the next launch prints only the page line,
            // without the update notice.
            Assert.Equal("1.5.3", IsolatedStorageSettings.ApplicationSettings["Update"]);
            Assert.Equal("page: MainPage" + Environment.NewLine, Run(""));
        }

        [Fact]
        public void DragMovesBothHalvesMirrored()
        {
            OpenView("drag image1 10 5\ndrag image2 3 -1");
            CompositeTransform transform1 = Find<CompositeTransform>("compositeTransform1");
            CompositeTransform transform2 = Find<CompositeTransform>("compositeTransform2");

            // Drags on image2 are mirrored in X: 10 − 3 = 7 and 5 + (−1) = 4. image2 gets the same
            // offsets with X negated.
            Assert.Equal((1600 / 4.25 + 7, 4), (transform1.TranslateX, transform1.TranslateY));
            Assert.Equal((-1600 / 4.25 - 7, 4), (transform2.TranslateX, transform2.TranslateY));
        }

        [Fact]
        public void PinchTurnsBothHalvesInMirrorAndScalesBothAlike()
        {
            OpenView("pinch image1 30 2\npinch image2 10 0.25");
            CompositeTransform transform1 = Find<CompositeTransform>("compositeTransform1");
            CompositeTransform transform2 = Find<CompositeTransform>("compositeTransform2");

            // image2's turn counts against image1, giving 30 − 10 = 20, while scales multiply
            // alike, giving 2 × 0.25 = 0.5.
            Assert.Equal((20, 0.5, 0.5), (transform1.Rotation, transform1.ScaleX, transform1.ScaleY));
            Assert.Equal((-20, 0.5, 0.5), (transform2.Rotation, transform2.ScaleX, transform2.ScaleY));
        }

        [Fact]
        public void SwitchSwapsTheMirroredHalf()
        {
            OpenView("button Choose another image");

            // Pressing the button with this text moves the 180° projection from image2 to image1.
            Assert.Equal(180, ((PlaneProjection)Find<Image>("image1").Projection).RotationY);
            Assert.Equal(0, ((PlaneProjection)Find<Image>("image2").Projection).RotationY);
        }

        [Fact]
        public void SaveWritesAPageSizedJpegIntoTheMediaLibrary()
        {
            string output = OpenView("button Save");
            // Captures the saved path printed between "saved:" and the success message.
            string saved = Regex.Match(output, "saved: (.*)\\s+message: Success: " + Regex.Escape(AppResources.Message4)).Groups[1].Value;

            Assert.Matches("^" + Regex.Escape(Environment.GetEnvironmentVariable("MEDIA_LIBRARY")) + "/Symmetry_You_\\d{4}-\\d\\d-\\d\\d_\\d\\d-\\d\\d-\\d\\d_\\.jpg$", saved);
            Assert.Equal((480, 800), Size(saved));
            // Deleting the first file leaves the next save as the only match for GetFiles.
            File.Delete(saved);
            // After the phone is turned, the same save comes out 800x480, so the saved size
            // follows the page orientation.
            Handset.Turn(true);
            Handset.Button(AppResources.buttonSave);
            Assert.Equal((800, 480), Size(Directory.GetFiles(Path.GetDirectoryName(saved), "Symmetry_You_*")[0]));
        }

        private static (int, int) Size(string path)
        {
            using SKCodec codec = SKCodec.Create(path);
            // SKCodec reads the size from the header without decoding the image.
            return (codec.Info.Width, codec.Info.Height);
        }
    }
}
