/*
 * Shows a chosen JPEG as two mirrored copies side by side, so the user can line them up into a
 * symmetric picture and save the screen to the media library. The constructor reads the EXIF size
 * and orientation from App._stream, and when needed turns the pixels upright through RotateStream.
 * It then queues Image_Loaded, which decodes the stream at 800 px high into both images and
 * mirrors the second with a Y-axis projection. Drag and pinch handlers move the two composite
 * transforms in mirrored step, using start values that PinchStarted records. OrientationChanged
 * keeps the page orientation that the save button uses to size the screenshot.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ExifLib;
using Microsoft.Phone;
using Microsoft.Xna.Framework.Media;

namespace Symmetry_You
{
    public partial class ViewPage : PhoneApplicationPage
    {
        /// <summary>
        /// EXIF orientation and pixel size are read in the constructor; Image_Loaded later replaces
        /// _width and _height with the decoded, already upright size.
        /// </summary>
        private ExifOrientation _orientation;
        private int _width;
        private int _height;
        /// <summary>
        /// Clockwise degrees needed to bring the image upright; orientations the constructor's
        /// switch does not list leave it at the default 0.
        /// </summary>
        private int _angle;

        /// <summary>
        /// Holds either "Portrait" or "Landscape"; buttonSave_Click matches these exact strings to
        /// pick the screenshot size.
        /// </summary>
        private string _pageOrientation = "Portrait";

        /// <summary>
        /// Rotation and scale of each transform when a pinch begins; the pinch delta handlers apply
        /// the gesture's totals to these values, so PinchStarted must have run first.
        /// </summary>
        private double _initialAngle1, _initialAngle2;
        private double _initialScale1, _initialScale2;

        /// <summary>
        /// One projection per image; a RotationY of 180 shows an image mirrored, and
        /// buttonSwitch_Click swaps which image has it.
        /// </summary>
        private PlaneProjection _planeProjection1 = new PlaneProjection();
        private PlaneProjection _planeProjection2 = new PlaneProjection();

        private IsolatedStorageSettings _isolatedStorageSettings = IsolatedStorageSettings.ApplicationSettings;

        // Constructor
        public ViewPage()
        {
            InitializeComponent();
            JpegInfo jpegInfo = ExifReader.ReadJpeg(App._stream, App._fileName);

            _width = jpegInfo.Width;
            _height = jpegInfo.Height;
            _orientation = jpegInfo.Orientation;

            switch (jpegInfo.Orientation)
            {
                case ExifOrientation.Undefined: _angle = 0; break;
                case ExifOrientation.TopLeft: _angle = 0; break;
                case ExifOrientation.TopRight: _angle = 90; break;
                case ExifOrientation.BottomRight: _angle = 180; break;
                case ExifOrientation.BottomLeft: _angle = 270; break;
            }

            // Only a nonzero angle replaces App._stream with a rotated copy, so upright images are
            // decoded from the original stream.
            if (_angle > 0)
            {
                App._stream = RotateStream(App._stream, _angle);
            }

            // Queued on the dispatcher, so the decode and layout run after the constructor has
            // returned.
            Dispatcher.BeginInvoke(() => Image_Loaded(App._stream));


            ApplicationBarIconButton appBarSwitchButton = new ApplicationBarIconButton(new Uri("images/appbar.switch.rest.png", UriKind.Relative));
            appBarSwitchButton.Text = AppResources.buttonSwitch;
            appBarSwitchButton.Click += buttonSwitch_Click;
            ApplicationBar.Buttons.Add(appBarSwitchButton);
            ApplicationBarIconButton appBarSaveButton = new ApplicationBarIconButton(new Uri("images/appbar.save.rest.png", UriKind.Relative));
            appBarSaveButton.Text = AppResources.buttonSave;
            appBarSaveButton.Click += buttonSave_Click;
            ApplicationBar.Buttons.Add(appBarSaveButton);
        }

        /// <summary>
        /// Returns a JPEG stream of the image turned clockwise by angle degrees, which must be a
        /// non-negative multiple of 90; a multiple of 360 gives back the same stream, rewound. For
        /// 90 and 270 the output swaps width and height. Each source pixel (x, y) is copied to its
        /// turned place: with a 4x3 source at 90 degrees the output is 3x4, and pixel (0, 0) lands
        /// at index (3 - 0 - 1) + 0 * 3 = 2, the top-right corner.
        /// </summary>
        private Stream RotateStream(Stream stream, int angle)
        {
            stream.Position = 0;

            if (angle % 90 != 0 || angle < 0) throw new ArgumentException();
            if (angle % 360 == 0) return stream;

            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(stream);
            WriteableBitmap bitmapSrc = new WriteableBitmap(bitmap);
            WriteableBitmap bitmapDst = null;

            if (angle % 180 == 0)
            {
                bitmapDst = new WriteableBitmap(bitmapSrc.PixelWidth, bitmapSrc.PixelHeight);
            }
            else
            {
                bitmapDst = new WriteableBitmap(bitmapSrc.PixelHeight, bitmapSrc.PixelWidth);
            }

            for (int x = 0; x < bitmapSrc.PixelWidth; x++)
            {
                for (int y = 0; y < bitmapSrc.PixelHeight; y++)
                {
                    switch (angle % 360)
                    {
                        case 90:
                            bitmapDst.Pixels[(bitmapSrc.PixelHeight - y - 1) + x * bitmapDst.PixelWidth] = bitmapSrc.Pixels[x + y * bitmapSrc.PixelWidth];
                            break;
                        case 180:
                            // At 180 the output has the same width as the source, so the source
                            // stride gives the right row length.
                            bitmapDst.Pixels[(bitmapSrc.PixelWidth - x - 1) + (bitmapSrc.PixelHeight - y - 1) * bitmapSrc.PixelWidth] = bitmapSrc.Pixels[x + y * bitmapSrc.PixelWidth];
                            break;
                        case 270:
                            bitmapDst.Pixels[y + (bitmapSrc.PixelWidth - x - 1) * bitmapDst.PixelWidth] = bitmapSrc.Pixels[x + y * bitmapSrc.PixelWidth];
                            break;
                    }
                }
            }

            MemoryStream result = new MemoryStream();
            // The turned pixels are re-encoded at quality 100, and the returned stream is left at
            // its end.
            bitmapDst.SaveJpeg(result, bitmapDst.PixelWidth, bitmapDst.PixelHeight, 0, 100);

            bitmap.UriSource = null;
            bitmap = null;
            bitmapSrc = null;
            bitmapDst = null;

            return result;
        }

        private void Image_Loaded(Stream stream)
        {
            BitmapImage image = new BitmapImage();
            // The EXIF read or RotateStream has left the stream at its end, so it is rewound
            // before the first decode too.
            stream.Seek(0, SeekOrigin.Begin);
            image.SetSource(stream);
            _width = image.PixelWidth;
            _height = image.PixelHeight;            

            // Scale factor that makes the displayed height 800 px: a 1200x1600 image gives 0.5 and
            // shows as 600x800.
            double resize = 800d / image.PixelHeight;

            image1.Width = (int)(image.PixelWidth * resize);
            image1.Height = (int)(image.PixelHeight * resize);
            image2.Width = (int)(image.PixelWidth * resize);
            image2.Height = (int)(image.PixelHeight * resize);

            stream.Seek(0, SeekOrigin.Begin);
            
            // The JPEG is decoded directly at the displayed size rather than at full resolution,
            // and both images then share this one bitmap.
            image1.Source = PictureDecoder.DecodeJpeg(stream, (int)(image.PixelWidth * resize), (int)(image.PixelHeight * resize));
            image2.Source = image1.Source;

            _planeProjection1.RotationY = 0;
            image1.Projection = _planeProjection1;

            // Turning the second image 180 degrees about Y shows it mirrored left to right,
            // forming the symmetric half.
            _planeProjection2.RotationY = 180;
            image2.Projection = _planeProjection2;
            
            scrollViewer1.HorizontalAlignment = HorizontalAlignment.Center;
            scrollViewer2.HorizontalAlignment = HorizontalAlignment.Center;
            scrollViewer1.VerticalAlignment = VerticalAlignment.Center;
            scrollViewer2.VerticalAlignment = VerticalAlignment.Center;

            // The transform centres use the displayed size, as the image is always scaled to 800 px
            // high.
            if (_height > 800)
            {
                compositeTransform1.CenterX = image1.Width / 2;
                compositeTransform1.CenterY = image1.Height / 2;
                compositeTransform2.CenterX = image1.Width / 2;
                compositeTransform2.CenterY = image1.Height / 2;
            }
            else {
                compositeTransform1.CenterX = image1.Width / 2;
                compositeTransform1.CenterY = image1.Height / 2;
                compositeTransform2.CenterX = image1.Width / 2;
                compositeTransform2.CenterY = image1.Height / 2;
            }

            // Shifts the two copies toward each other by equal and opposite amounts; a 600 px wide
            // image gives about 141 px each way.
            compositeTransform1.TranslateX = image1.Width / 4.25;
            compositeTransform2.TranslateX = -image1.Width / 4.25;

            image.UriSource = null;
            image = null;
        }

        /// <summary>
        /// Dragging the first image moves both images together vertically but in opposite
        /// directions horizontally, so the pair stays mirrored about the centre.
        /// </summary>
        private void GestureListener_DragDelta1(object sender, Microsoft.Phone.Controls.DragDeltaGestureEventArgs e)
        {
            compositeTransform1.TranslateX += e.HorizontalChange;
            compositeTransform1.TranslateY += e.VerticalChange;
            compositeTransform2.TranslateX -= e.HorizontalChange;
            compositeTransform2.TranslateY += e.VerticalChange;
        }

        /// <summary>
        /// Same mirrored move as DragDelta1 with the horizontal signs reversed, because this image
        /// is shown flipped.
        /// </summary>
        private void GestureListener_DragDelta2(object sender, Microsoft.Phone.Controls.DragDeltaGestureEventArgs e)
        {
            compositeTransform1.TranslateX -= e.HorizontalChange;
            compositeTransform1.TranslateY += e.VerticalChange;
            compositeTransform2.TranslateX += e.HorizontalChange;
            compositeTransform2.TranslateY += e.VerticalChange;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The message shows only once: after it is shown, the stored setting matches the fixed
            // string, so later loads skip it until that string changes.
            if (_isolatedStorageSettings["Update"].ToString() != "1.5.3")
            {
                _isolatedStorageSettings["Update"] = "1.5.3";
                MessageBox.Show(AppResources.Message3, AppResources.Prompt, MessageBoxButton.OK);
            }
        }

        private void buttonSwitch_Click(object sender, EventArgs e)
        {
            // Swaps which image is mirrored, so the other side of the picture becomes the
            // symmetric half.
            if (_planeProjection1.RotationY == 0)
            {
                _planeProjection1.RotationY = 180;
                _planeProjection2.RotationY = 0;
            }
            else
            {
                _planeProjection1.RotationY = 0;
                _planeProjection2.RotationY = 180;
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();

            // The screen is first written to a fixed isolated storage file, replacing any earlier
            // one, and is then read back for the media library.
            IsolatedStorageFileStream iso = file.CreateFile("Screenshot");

            // Renders the page as it is currently shown into a bitmap.
            WriteableBitmap screenshot = new WriteableBitmap(this, null);

            switch (_pageOrientation)
            {
                case "Portrait":
                    // The output size follows _pageOrientation, which only OrientationChanged
                    // updates.
                    screenshot.SaveJpeg(iso, 480, 800, 0, 100);                    
                    break;
                case "Landscape":
                    screenshot.SaveJpeg(iso, 800, 480, 0, 100);                    
                    break;
            }

            iso.Close();

            // Reopening the file for reading gives a stream at its start that holds the complete
            // JPEG written above.
            iso = file.OpenFile("Screenshot", FileMode.Open, FileAccess.Read);

            MediaLibrary library = new MediaLibrary();
            // The picture is named with the local time, down to the second.
            library.SavePicture("Symmetry_You_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss_") + ".jpg", iso);

            MessageBox.Show(AppResources.Message4, AppResources.Success, MessageBoxButton.OK);

            screenshot = null;

            library.Dispose();
            library = null;

            iso.Close();
            iso.Dispose();
            iso = null;

            file.Dispose();
            file = null;
        }

        private void GestureListener_PinchDelta1(object sender, PinchGestureEventArgs e)
        {
            // Rotation is opposite for the two copies, which keeps them mirror images, while both
            // scale by the same ratio from their start values.
            compositeTransform1.Rotation = _initialAngle1 + e.TotalAngleDelta;
            compositeTransform2.Rotation = _initialAngle2 - e.TotalAngleDelta;
            compositeTransform1.ScaleX = compositeTransform1.ScaleY = _initialScale1 * e.DistanceRatio;
            compositeTransform2.ScaleX = compositeTransform2.ScaleY = _initialScale2 * e.DistanceRatio;
        }

        private void GestureListener_PinchDelta2(object sender, PinchGestureEventArgs e)
        {
            // Mirror of PinchDelta1, with the angle signs reversed for the other image.
            compositeTransform1.Rotation = _initialAngle1 - e.TotalAngleDelta;
            compositeTransform2.Rotation = _initialAngle2 + e.TotalAngleDelta;
            compositeTransform1.ScaleX = compositeTransform1.ScaleY = _initialScale1 * e.DistanceRatio;
            compositeTransform2.ScaleX = compositeTransform2.ScaleY = _initialScale2 * e.DistanceRatio;
        }

        private void GestureListener_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            // Stores the start values for the pinch delta handlers, because the gesture reports
            // totals measured from when the pinch began.
            _initialAngle1 = compositeTransform1.Rotation;
            _initialAngle2 = compositeTransform2.Rotation;
            _initialScale1 = compositeTransform1.ScaleX;
            _initialScale2 = compositeTransform2.ScaleX;
        }

        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Any other orientation value leaves _pageOrientation unchanged.
            if (e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
            {
                _pageOrientation = "Landscape";
            }
            else if (e.Orientation == PageOrientation.PortraitUp || e.Orientation == PageOrientation.PortraitDown)
            {
                _pageOrientation = "Portrait";
            }
        }
    }
}
