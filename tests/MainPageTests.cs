/*
 * Drives the app with command scripts through Start.Run and checks the transcript it prints, made
 * of page:, message: and task: lines, along with state read back from the current page, App and
 * isolated storage. Every test starts with NewUser, which clears storage, makes a fresh media
 * library folder and sets a trial licence. Several Run calls in one test model relaunches that
 * share the stored settings, and Handset calls act on the app that is still loaded after the last
 * Run. Trial tests count photo uses both in App._trial and in the "Trial" setting.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Stubs;
using Xunit;
using static Symmetry_You.Tests.Start;

namespace Symmetry_You.Tests
{
    public class MainPageTests
    {
        /// <summary>
        /// Messages print as "message: title: text". Here two resource strings are joined by a
        /// blank line.
        /// </summary>
        private static readonly string UpdateNotice = "message: Update: " + AppResources.Message2 + Environment.NewLine + Environment.NewLine + AppResources.Message5;

        /// <summary>
        /// The prompt is followed at once by the Marketplace launch, and the identifier must match
        /// the literal the app passes.
        /// </summary>
        private static readonly string TrialPrompt = "message: Premium solution: " + AppResources.Message0 + Environment.NewLine
            + "task: MarketplaceDetailTask ContentIdentifier=YOUR_APP_ID";

        [Fact]
        public void LaunchShowsTheMainPageAndTheUpdateNoticeOnEachLoad()
        {
            NewUser();
            string output = Run("");

            // StartsWith pins the notice directly after the first page line.
            Assert.StartsWith("page: MainPage" + Environment.NewLine + UpdateNotice, output);
            Assert.True(App.IsTrial);
            Assert.Equal(new[] { "Rate", "Share", "Contact" }, Page().ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select(b => b.Text));
            // The notice comes back on a second launch because no view was opened, and opening the
            // view is what stores the Update setting.
            Assert.Contains(UpdateNotice, Run(""));
        }

        [Theory]
        [InlineData("button Rate", "task: MarketplaceReviewTask")]
        [InlineData("button Share", "task: ShareLinkTask Title=SYMMETRY LinkUri=http://windowsphone.com/s?appid=YOUR_APP_ID Message=Symmetry is highly with color harmonized with the special theme it is a must have symmetry application")]
        [InlineData("button Contact", "task: EmailComposeTask To=feedback@maker.example Subject=Contact - SYMMETRY")]
        [InlineData("tap image3", "task: MarketplaceDetailTask ContentIdentifier=FACE_SYMMETRY_APP_ID")]
        [InlineData("tap image4", "task: MarketplaceDetailTask ContentIdentifier=MATH_CLOCK_APP_ID")]
        public void LaunchersShowTheirFields(string command, string task)
        {
            NewUser();
            // The launcher line must be the last thing printed.
            Assert.EndsWith(task + Environment.NewLine, Run(command));
        }

        [Fact]
        public void ReturningFromATaskReadsTheLicenceAgain()
        {
            NewUser();
            Run("");
            // The licence is changed after the run. Tapping image3 launches a task, and returning
            // from it must read the licence again for App.IsTrial to follow.
            LicenseInformation.trial = false;
            Handset.Tap("image3");

            Assert.False(App.IsTrial);
        }

        [Fact]
        public void CameraPhotoCountsATrialUseAndOpensTheView()
        {
            NewUser();
            Assert.EndsWith("task: CameraCaptureTask" + Environment.NewLine, Run("tap image1"));
            // LayoutRoot is fetched before the photo arrives, because Find searches whatever page
            // is current and that becomes ViewPage.
            UIElement tiles = Find<UIElement>("LayoutRoot");
            // Delivers the photo to the CameraCaptureTask left pending by the run above.
            Handset.Photo(Photo(1));

            Assert.Equal(Visibility.Collapsed, tiles.Visibility);
            Assert.IsType<ViewPage>(Page());
            Assert.Equal(1, App._trial);
            Assert.Equal(1, IsolatedStorageSettings.ApplicationSettings["Trial"]);
        }

        [Fact]
        public void ChooserCancelledSpendsAUseAndPickedOpensTheView()
        {
            NewUser();
            // A cancelled chooser still spends one use, as the setting shows.
            string output = Run("tap image2\nphoto cancel");

            Assert.EndsWith("task: PhotoChooserTask ShowCamera=False" + Environment.NewLine, output);
            Assert.Equal(1, IsolatedStorageSettings.ApplicationSettings["Trial"]);
            // In the new run the stored count is 1, under the limit, so the picked photo opens the
            // view.
            Assert.Contains("page: ViewPage", Run("tap image2\nphoto " + Photo(1)));
        }

        [Fact]
        public void TenTrialUsesLeaveOnlyTheStorePrompt()
        {
            NewUser();
            // Trace: 9 cancelled chooser launches plus one cancelled camera launch make 10 uses.
            // The last tap image1 and tap image2 each get the prompt instead of a task, which
            // gives 2 prompts. A fresh run resets App._trial to 0 but still prompts, because
            // "Trial" holds 10.
            string output = Run(string.Concat(Enumerable.Repeat("tap image2\nphoto cancel\n", 9)) + "tap image1\nphoto cancel\ntap image1\ntap image2");

            Assert.Equal(9, Regex.Matches(output, "PhotoChooserTask").Count);
            Assert.Single(Regex.Matches(output, "CameraCaptureTask"));
            Assert.Equal(2, Regex.Matches(output, Regex.Escape(TrialPrompt)).Count);
            Assert.EndsWith(TrialPrompt + Environment.NewLine, Run("tap image2"));
        }

        [Fact]
        public void FullLicenceIgnoresTheSpentUses()
        {
            NewUser();
            // Ten cancels use up every trial use before the licence turns full.
            Run(string.Concat(Enumerable.Repeat("tap image2\nphoto cancel\n", 10)));
            LicenseInformation.trial = false;

            Assert.EndsWith("task: CameraCaptureTask" + Environment.NewLine, Run("tap image1"));
        }

        [Fact]
        public void BackAsksBeforeExit()
        {
            NewUser();
            // The answer line comes before back, presetting the reply to the Exit prompt so the
            // app stays. The second run has no such line, and the app exits.
            string output = Run("answer cancel\nback");

            Assert.EndsWith("message: Exit: Exit now?" + Environment.NewLine, output);
            Assert.True(Handset.Running);
            Assert.EndsWith("exit" + Environment.NewLine, Run("back"));
            Assert.False(Handset.Running);
        }

        [Theory]
        [InlineData("token")]
        [InlineData("FileId")]
        public void PhotosHubOpensThePictureOnce(string key)
        {
            NewUser();
            // The photo's file name is passed as a launch argument, as the Photos hub would, under
            // either key. Back then returns to MainPage, so the view opens only once.
            string output = Run("back", key + "=" + System.IO.Path.GetFileName(Photo(1)));

            Assert.Equal(new[] { "page: MainPage", "page: ViewPage", "page: MainPage" }, Regex.Matches(output, "page: \\w+").Select(m => m.Value));
        }

        [Fact]
        public void BackFromTheViewShowsTheTilesAgain()
        {
            NewUser();
            string output = Run("tap image1\nphoto " + Photo(1) + "\nback");

            Assert.EndsWith("page: MainPage" + Environment.NewLine, output);
            // The tiles that the view collapsed are visible again after back.
            Assert.Equal(Visibility.Visible, Find<UIElement>("LayoutRoot").Visibility);
        }
    }
}
