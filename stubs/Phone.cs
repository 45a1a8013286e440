// Stand-in of the phone's own libraries: pages and the frame (Microsoft.Phone.Controls), the
// Windows Phone Toolkit's gestures, the app's lifetime and app bar (Microsoft.Phone.Shell), the
// launchers and choosers (Microsoft.Phone.Tasks) and the licence (Microsoft.Phone.Marketplace).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Stubs;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// PhoneApplicationFrame keeps the page stack. Navigate builds a page from the app assembly's
    /// type named after the URI's file, fills its NavigationContext from the query and pushes it.
    /// GoBack pops the page unless BackKeyPress cancels, and exits the app once the stack is empty.
    /// Launchers and choosers report through Handset, which raises PhoneApplicationService's
    /// Deactivated and Activated events. Gestures reach the GestureListener attached to an element.
    /// </summary>
    public enum PageOrientation { PortraitUp, PortraitDown, LandscapeLeft, LandscapeRight }

    public class OrientationChangedEventArgs : EventArgs
    {
        public PageOrientation Orientation { get; internal set; }
    }

    public class PhoneApplicationPage : ContentControl
    {
        public IApplicationBar ApplicationBar { get; set; }

        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; } = new NavigationContext();

        public event EventHandler<CancelEventArgs> BackKeyPress;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        /// <summary>
        /// Returns whether the page cancelled the Back key.
        /// </summary>
        internal bool RaiseBackKeyPress()
        {
            CancelEventArgs e = new CancelEventArgs();
            BackKeyPress?.Invoke(this, e);
            return e.Cancel;
        }

        internal void RaiseOrientationChanged(PageOrientation orientation)
        {
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs { Orientation = orientation });
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        /// <summary>
        /// The frame that the app made; the phone navigates it.
        /// </summary>
        internal static PhoneApplicationFrame current;

        private readonly Stack<PhoneApplicationPage> pages = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            current = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Creates the page class named after the XAML file, with the URI's query.
        /// </summary>
        public bool Navigate(Uri source)
        {
            string[] parts = source.OriginalString.Split('?');
            string name = Path.GetFileNameWithoutExtension(parts[0]);
            Type type = Application.Current.GetType().Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == name && typeof(PhoneApplicationPage).IsAssignableFrom(t));
            if (type == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            // The page is built and shown before Navigate returns. The phone's frame navigates
            // asynchronously, so there OnNavigatedTo and Navigated come only after the call.
            PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(type);
            page.NavigationService = new NavigationService(this);
            foreach (string pair in parts.Skip(1).SelectMany(q => q.Split('&')))
            {
                string[] item = pair.Split('=');
                page.NavigationContext.QueryString[Uri.UnescapeDataString(item[0])] = Uri.UnescapeDataString(item.Length > 1 ? item[1] : "");
            }
            pages.Push(page);
            Show(page);
            return true;
        }

        /// <summary>
        /// The Back key: back to the page below, or from the first page out of the app.
        /// </summary>
        internal void GoBack()
        {
            if (pages.Peek().RaiseBackKeyPress())
                return;
            pages.Pop();
            if (pages.Count == 0)
                Handset.Exit(true);
            else
                Show(pages.Peek());
        }

        private void Show(PhoneApplicationPage page)
        {
            Content = page;
            Handset.Show("page: " + page.GetType().Name);
            // These args carry no Uri, Content or NavigationMode, which the phone's navigation
            // args do, so OnNavigatedTo cannot tell a forward navigation from Back.
            NavigationEventArgs e = new NavigationEventArgs();
            page.NavigatedTo(e);
            page.RaiseLoaded();
            Navigated?.Invoke(this, e);
        }
    }

    /// <summary>
    /// The Windows Phone Toolkit's attached gesture listener.
    /// </summary>
    public static class GestureService
    {
        private static readonly ConditionalWeakTable<object, GestureListener> listeners = new ConditionalWeakTable<object, GestureListener>();

        public static GestureListener GetGestureListener(object obj)
        {
            return listeners.GetValue(obj, o => new GestureListener());
        }

        public static void SetGestureListener(object obj, GestureListener value)
        {
            listeners.AddOrUpdate(obj, value);
        }
    }

    public class GestureListener
    {
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;

        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;

        public event EventHandler<PinchGestureEventArgs> PinchDelta;

        internal void Drag(object element, double horizontalChange, double verticalChange)
        {
            // A drag is a single DragDelta, with none of the DragStarted and DragCompleted events
            // that the toolkit's listener raises around it.
            DragDelta?.Invoke(element, new DragDeltaGestureEventArgs { HorizontalChange = horizontalChange, VerticalChange = verticalChange });
        }

        /// <summary>
        /// A pinch: started, then one change by the angle and the distance ratio given.
        /// </summary>
        internal void Pinch(object element, double totalAngleDelta, double distanceRatio)
        {
            // PinchStarted carries no Distance or Angle, and no PinchCompleted follows, unlike the
            // toolkit's listener.
            PinchStarted?.Invoke(element, new PinchStartedGestureEventArgs());
            PinchDelta?.Invoke(element, new PinchGestureEventArgs { TotalAngleDelta = totalAngleDelta, DistanceRatio = distanceRatio });
        }
    }

    public class DragDeltaGestureEventArgs : EventArgs
    {
        public double HorizontalChange { get; internal set; }

        public double VerticalChange { get; internal set; }
    }

    public class PinchStartedGestureEventArgs : EventArgs
    {
    }

    public class PinchGestureEventArgs : EventArgs
    {
        public double TotalAngleDelta { get; internal set; }

        public double DistanceRatio { get; internal set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void RaiseActivated()
        {
            Activated?.Invoke(this, new ActivatedEventArgs());
        }

        internal void RaiseDeactivated()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        internal void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public interface IApplicationBar
    {
        IList Buttons { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        /// <summary>
        /// The icon URI is dropped; the phone's button keeps it as IconUri.
        /// </summary>
        public ApplicationBarIconButton(Uri iconUri)
        {
        }

        public string Text { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }

        public string OriginalFileName { get; internal set; }
    }

    /// <summary>
    /// A launcher shows its fields, and the app comes back at once.
    /// </summary>
    public abstract class Launcher
    {
        public void Show()
        {
            Handset.Launch(this);
        }
    }

    public sealed class MarketplaceReviewTask : Launcher
    {
    }

    public sealed class MarketplaceDetailTask : Launcher
    {
        public string ContentIdentifier { get; set; }
    }

    public sealed class ShareLinkTask : Launcher
    {
        public string Title { get; set; }

        public Uri LinkUri { get; set; }

        public string Message { get; set; }
    }

    public sealed class EmailComposeTask : Launcher
    {
        public string To { get; set; }

        public string Subject { get; set; }
    }

    /// <summary>
    /// A chooser stays open until the user gives it a photo or cancels it.
    /// </summary>
    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        public void Show()
        {
            Handset.Choose(result => Completed?.Invoke(this, (TTaskEventArgs)result), this);
        }
    }

    public sealed class CameraCaptureTask : ChooserBase<PhotoResult>
    {
    }

    public sealed class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public bool ShowCamera { get; set; }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        /// <summary>
        /// The stand-in answers trial; only a test's own call may set it otherwise.
        /// </summary>
        internal static bool trial = true;

        public bool IsTrial()
        {
            return trial;
        }
    }
}
