// Stand-in of the phone's Silverlight runtime (System.Windows and its Controls, Media, Navigation,
// Input and Threading): the element tree, events and values that the app uses, without a renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Stubs;

namespace System.Windows
{
    /// <summary>
    /// Handset and the frame reach into Application.Current, the one static Dispatcher queue and
    /// each FrameworkElement's names table. FindName looks only in that table. Actions queued with
    /// BeginInvoke wait until Handset runs them after an input.
    /// </summary>
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public UIElement RootVisual { get; set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// Returns whether the app handled the exception; if not, the phone closes it.
        /// </summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            // The args carry no ExceptionObject, unlike Silverlight's, so a handler cannot see
            // which exception was thrown.
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum Visibility { Visible, Collapsed }

    public enum HorizontalAlignment { Stretch, Center }

    public enum VerticalAlignment { Stretch, Center }

    public class UIElement
    {
        private static readonly Dispatcher dispatcher = new Dispatcher();

        public Dispatcher Dispatcher { get { return dispatcher; } }

        public Visibility Visibility { get; set; }

        public Transform RenderTransform { get; set; }

        public Projection Projection { get; set; }

        public event EventHandler<GestureEventArgs> Tap;

        internal void RaiseTap()
        {
            Tap?.Invoke(this, new GestureEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// The x:Name of every element that the XAML of this page (or app) holds.
        /// </summary>
        internal readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            names.TryGetValue(name, out object element);
            return element;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { OK, Cancel }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Handset.Show("message: " + caption + ": " + messageBoxText);
            // Nothing waits here. An OKCancel box returns the answer set beforehand, which is OK
            // unless Answer asked for Cancel, while the phone's MessageBox blocks until the user
            // chooses.
            return button == MessageBoxButton.OKCancel ? Handset.TakeAnswer() : MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// One queue for the app's one UI thread; the phone runs it after each input.
        /// </summary>
        internal static readonly Queue<Action> queue = new Queue<Action>();

        public void BeginInvoke(Action a)
        {
            queue.Enqueue(a);
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public IList Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }
}

namespace System.Windows.Media
{
    public class ImageSource
    {
    }

    public class Transform
    {
    }

    public sealed class CompositeTransform : Transform
    {
        public double CenterX { get; set; }

        public double CenterY { get; set; }

        public double TranslateX { get; set; }

        public double TranslateY { get; set; }

        public double Rotation { get; set; }

        public double ScaleX { get; set; } = 1;

        public double ScaleY { get; set; } = 1;
    }

    public class Projection
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public double RotationY { get; set; }
    }
}
