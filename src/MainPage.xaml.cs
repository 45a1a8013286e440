/*
 * Brings a photo into the app and hands it to the viewing page. The photo comes from the camera,
 * from the photo chooser, or from a picture token passed in the navigation query string. Its
 * stream and file name are stored in static fields on App, and the page then navigates to
 * /ViewPage.xaml. In trial mode, a count of completed camera and chooser tasks is saved in
 * isolated storage. Once that count goes above nine, the two image taps show a purchase prompt
 * instead of launching a task. LayoutRoot is collapsed before leaving the page and made visible
 * again in Loaded.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;

namespace Symmetry_You
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();

            // App.IsTrial is set by App's launching and activation handlers. A saved count is
            // loaded into App._trial, and a missing key is seeded with 0 so later writes have a
            // key to update.
            if (App.IsTrial)
            {
                if (_isolatedStorageSettings.Contains("Trial"))
                    App._trial = (int)_isolatedStorageSettings["Trial"];
                else
                    _isolatedStorageSettings.Add("Trial", 0);
            }

            // The app bar buttons are built in code so their labels come from AppResources. Each
            // click handler launches a platform task.
            ApplicationBarIconButton appBarRateButton =
                 new ApplicationBarIconButton(new Uri("/images/appbar.favs.rest.png", UriKind.Relative));
            appBarRateButton.Text = AppResources.buttonRate;
            appBarRateButton.Click += new EventHandler(buttonRate_Click);
            ApplicationBar.Buttons.Add(appBarRateButton);

            ApplicationBarIconButton appBarShareButton =
                new ApplicationBarIconButton(new Uri("/images/appbar.share.rest.png", UriKind.Relative));
            appBarShareButton.Text = AppResources.buttonShare;
            appBarShareButton.Click += new EventHandler(buttonShare_Click);
            ApplicationBar.Buttons.Add(appBarShareButton);

            ApplicationBarIconButton appBarContactButton =
                 new ApplicationBarIconButton(new Uri("/images/appbar.feature.email.rest.png", UriKind.Relative));
            appBarContactButton.Text = AppResources.buttonContact;
            appBarContactButton.Click += new EventHandler(buttonContact_Click);
            ApplicationBar.Buttons.Add(appBarContactButton);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this settings reference is ready
        /// when the constructor reads the "Trial" key.
        /// </summary>
        private IsolatedStorageSettings _isolatedStorageSettings = IsolatedStorageSettings.ApplicationSettings;

        private void buttonRate_Click(object sender, EventArgs e)
        {
            // Any exception from creating or showing the review task is swallowed, so a failed
            // launch leaves the page as it was.
            try
            {
                MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();

                marketplaceReviewTask.Show();

                marketplaceReviewTask = null;
            }
            catch
            {
            }
        }

        private void buttonShare_Click(object sender, EventArgs e)
        {
            try
            {
                // The title and message come from localized resources. The link is a fixed
                // absolute URI.
                ShareLinkTask shareLinkTask = new ShareLinkTask();

                shareLinkTask.Title = AppResources.Pivot;
                shareLinkTask.LinkUri = new Uri("http://windowsphone.com/s?appid=YOUR_APP_ID", UriKind.Absolute);
                shareLinkTask.Message = AppResources.shareLinkTask_Message;

                shareLinkTask.Show();

                shareLinkTask = null;
            }
            catch
            {
            }
        }

        private void buttonContact_Click(object sender, EventArgs e)
        {
            try
            {
                EmailComposeTask emailcomposeTask = new EmailComposeTask();

                // The subject is built from two resource strings joined by " - ".
                emailcomposeTask.To = "feedback@maker.example";

                emailcomposeTask.Subject = AppResources.buttonContact + " - " + AppResources.Pivot;

                emailcomposeTask.Show();

                emailcomposeTask = null;
            }
            catch { }
        }

        /// <summary>
        /// Both the camera task and the photo chooser report here. In trial mode the counter goes
        /// up before the result is checked, so a cancelled or failed task also counts. For example,
        /// a count of 9 becomes 10 and is saved, and the next image tap sees 10 &gt; 9 and shows
        /// the prompt.
        /// </summary>
        private void cameraCaptureTask_Completed(object sender, PhotoResult e)
        {
            if (App.IsTrial)
            {
                App._trial++;
                _isolatedStorageSettings["Trial"] = App._trial;
            }

            if (e.TaskResult == TaskResult.OK)
            {
                // Rewinding the stream makes the viewing page read the photo from its first byte.
                e.ChosenPhoto.Position = 0;
                App._stream = e.ChosenPhoto;
                App._fileName = e.OriginalFileName;

                // The page is hidden while it leaves. Loaded shows it again when the user comes
                // back.
                LayoutRoot.Visibility = Visibility.Collapsed;
                // The navigation is queued on the dispatcher, so it runs after this handler
                // returns rather than inside the task's completion.
                Dispatcher.BeginInvoke(() =>
                {
                    NavigationService.Navigate(new Uri("/ViewPage.xaml", UriKind.Relative));
                });
            }
        }
        // http://stackoverflow.com/questions/1147921/how-to-use-cameracapturetask-on-windows-phone-7-and-c-sharp
        // 接到图片浏览器的 PhotoChooserTask 也应这样检测
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            MediaLibrary library = new MediaLibrary();
            try
            {
                // Either query key carries a value that is resolved through the media library to a
                // picture's image stream and name. The page then leaves for the viewing page just
                // as after a camera or chooser result.
                if (NavigationContext.QueryString.ContainsKey("token"))
                {  // 按3.0Beta使用新型设备的Library
                   // http://developer.nokia.com/Community/Discussion/showthread.php/223815-GetPictureFromToken-url-parameter-protocol-issue?p=623222#
                    App._stream = library.GetPictureFromToken(NavigationContext.QueryString["token"]).GetImage();
                    App._fileName = library.GetPictureFromToken(NavigationContext.QueryString["token"]).Name;
                    LayoutRoot.Visibility = Visibility.Collapsed;
                    Dispatcher.BeginInvoke(() =>
                    {
                        NavigationService.Navigate(new Uri("/ViewPage.xaml", UriKind.Relative));
                    });
                    // The key is removed so that navigating back to this page finds no key and
                    // does not open the viewing page again.
                    NavigationContext.QueryString.Remove("token");
                }
                else if (NavigationContext.QueryString.ContainsKey("FileId"))
                {
                    App._stream = library.GetPictureFromToken(NavigationContext.QueryString["FileId"]).GetImage();
                    App._fileName = library.GetPictureFromToken(NavigationContext.QueryString["FileId"]).Name;
                    LayoutRoot.Visibility = Visibility.Collapsed;
                    Dispatcher.BeginInvoke(() =>
                    {
                        NavigationService.Navigate(new Uri("/ViewPage.xaml", UriKind.Relative));
                    });
                    NavigationContext.QueryString.Remove("FileId");
                }
            }
            finally
            {
                // The media library is disposed whether or not a picture was loaded or an
                // exception was thrown.
                if (library != null)
                {
                    library.Dispose();
                    // http://library.veriscript.com/?typename=VeriScan.Training.Slidetemplate&docId=100004A034
                    // Avoid Memory Leaks in Windows Phone 7 Apps (2/11)
                    // Your application needs to "clean up" any objects or resources that implement this interface when the view of these object / resources need to be released
                }
            }
        }

        private void image1_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Trial gate: once more than nine tasks have completed, this tap shows a message
            // instead of the camera. Pressing OK opens the marketplace detail page. The method
            // returns in every case, so the camera task is never shown.
            if (App._trial > 9)
            {
                MessageBoxResult result = MessageBox.Show(AppResources.Message0,
                 AppResources.Prompt, MessageBoxButton.OK);

                if (result.Equals((MessageBoxResult.OK)))
                {
                    try
                    {
                        MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                        marketplaceDetailTask.ContentIdentifier = "YOUR_APP_ID";

                        marketplaceDetailTask.Show();

                        marketplaceDetailTask = null;
                    }
                    catch { }
                }
                return;
            }

            try
            {
                CameraCaptureTask cameraCapturetask = new CameraCaptureTask();

                // The camera result goes to the shared completion handler, which applies the trial
                // count and the navigation.
                cameraCapturetask.Completed += new EventHandler<PhotoResult>(cameraCaptureTask_Completed);

                cameraCapturetask.Show();

                cameraCapturetask = null;

            }
            catch { }
        }

        private void image2_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // This is the same trial gate as the camera tap. It blocks the photo chooser once the
            // count is above nine.
            if (App._trial > 9)
            {
                MessageBoxResult result = MessageBox.Show(AppResources.Message0,
                 AppResources.Prompt, MessageBoxButton.OK);

                if (result.Equals((MessageBoxResult.OK)))
                {
                    try
                    {
                        MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                        marketplaceDetailTask.ContentIdentifier = "YOUR_APP_ID";

                        marketplaceDetailTask.Show();

                        marketplaceDetailTask = null;
                    }
                    catch { }
                }
                return;
            }

            try
            {
                PhotoChooserTask photoChooserTask = new PhotoChooserTask();

                photoChooserTask.Completed += new EventHandler<PhotoResult>(cameraCaptureTask_Completed);

                // ShowCamera is set to false, so the chooser offers only existing pictures. Taking
                // a new photo stays with the other image's camera task.
                photoChooserTask.ShowCamera = false;

                photoChooserTask.Show();

                photoChooserTask = null;
            }
            catch { }
        }

        /// <summary>
        /// The back key asks for confirmation. Choosing Cancel sets e.Cancel, which keeps the app
        /// open. OK lets the back navigation go ahead.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show(AppResources.Message1,
                 AppResources.Exit, MessageBoxButton.OKCancel);

                if (result.Equals((MessageBoxResult.Cancel)))
                {
                    e.Cancel = true;
                }
            }
            catch
            {
            }
        }

        private void image3_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                // Opens the marketplace detail page for the content identifier set below. Failures
                // are swallowed.
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                marketplaceDetailTask.ContentIdentifier = "FACE_SYMMETRY_APP_ID";

                marketplaceDetailTask.Show();

                marketplaceDetailTask = null;
            }
            catch { }
        }

        private void image4_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                // Works the same way as the handler above, with a different content identifier.
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                marketplaceDetailTask.ContentIdentifier = "MATH_CLOCK_APP_ID";

                marketplaceDetailTask.Show();

                marketplaceDetailTask = null;
            }
            catch { }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // An update message is shown when the stored "Update" value differs from the literal
            // it is compared with. When the key is absent, the message is shown and the key is
            // created.
            if (_isolatedStorageSettings.Contains("Update"))
            {
                if (_isolatedStorageSettings["Update"].ToString() != "1.5.3")
                {
                    MessageBox.Show(AppResources.Message2 + Environment.NewLine + Environment.NewLine + AppResources.Message5, AppResources.Update, MessageBoxButton.OK);
                }
            }
            else
            {
                _isolatedStorageSettings.Add("Update", "");
                MessageBox.Show(AppResources.Message2 + Environment.NewLine + Environment.NewLine + AppResources.Message5, AppResources.Update, MessageBoxButton.OK);
            }

            // LayoutRoot is collapsed only when the page left for the viewing page. Coming back
            // restores it here, and an already visible page is left alone.
            if (LayoutRoot.Visibility != Visibility.Collapsed)
                return;
            LayoutRoot.Visibility = Visibility.Visible;
        }
    }
}
