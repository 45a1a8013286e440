// The phone itself, as a stand-in: starts the app, runs its dispatcher, shows its messages and
// tasks as lines of text, and takes the user's input (taps, buttons, Back, gestures, photos).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace Stubs
{
    /// <summary>
    /// Drives the app as the phone would. Start must come first: it clears the dispatcher queue,
    /// the settings already read, the pending answer and any open chooser, then creates the app.
    /// Inside its first input it raises Launching and navigates to the manifest's DefaultTask page
    /// with the query added. Each later input goes through Input, which runs the action and then
    /// each queued dispatcher action until the queue is empty or the app has exited. An exception
    /// that the app's UnhandledException handler leaves unhandled ends the run. Choose keeps the
    /// chooser's callback until Photo completes it.
    /// </summary>
    public static class Handset
    {
        private static MessageBoxResult answer;

        private static Action<TaskEventArgs> chooser;

        public static bool Running { get; private set; }

        private static PhoneApplicationPage Page
        {
            get { return (PhoneApplicationPage)PhoneApplicationFrame.current.Content; }
        }

        /// <summary>
        /// Starts the app at the manifest's start page; the query is the Photos hub's, or empty.
        /// </summary>
        public static void Start<TApp>(string query) where TApp : Application, new()
        {
            Dispatcher.queue.Clear();
            IsolatedStorageSettings.Forget();
            answer = MessageBoxResult.OK;
            chooser = null;
            Running = true;
            new TApp();
            string startPage = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"))
                .Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            Input(() =>
            {
                PhoneApplicationService.Current.RaiseLaunching();
                PhoneApplicationFrame.current.Navigate(new Uri("/" + startPage + query, UriKind.Relative));
            });
        }

        internal static void Show(string line)
        {
            Console.WriteLine(line);
        }

        internal static void Exit(bool closing)
        {
            if (closing)
                PhoneApplicationService.Current.RaiseClosing();
            Show("exit");
            Running = false;
        }

        /// <summary>
        /// Runs one input, then the dispatcher's queue; an exception that the app does not handle
        /// closes it.
        /// </summary>
        private static void Input(Action action)
        {
            for (Action next = action; Running && next != null; next = Dispatcher.queue.Count > 0 ? Dispatcher.queue.Dequeue() : null)
            {
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    if (!Application.Current.RaiseUnhandledException(e))
                        Exit(false);
                }
            }
        }

        internal static MessageBoxResult TakeAnswer()
        {
            MessageBoxResult given = answer;
            answer = MessageBoxResult.OK;
            return given;
        }

        internal static void Launch(object task)
        {
            Show("task: " + Describe(task));
            PhoneApplicationService.Current.RaiseDeactivated();
            PhoneApplicationService.Current.RaiseActivated();
        }

        internal static void Choose(Action<TaskEventArgs> completed, object task)
        {
            Show("task: " + Describe(task));
            PhoneApplicationService.Current.RaiseDeactivated();
            chooser = completed;
        }

        /// <summary>
        /// Finishes the open camera or chooser with the photo at the path, or cancels it (null).
        /// </summary>
        public static void Photo(string path)
        {
            Action<TaskEventArgs> completed = chooser ?? throw new InvalidOperationException("No camera or chooser is open.");
            PhotoResult result = new PhotoResult { TaskResult = TaskResult.Cancel };
            if (path != null)
                result = new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(File.ReadAllBytes(path)), OriginalFileName = path };
            chooser = null;
            Input(() =>
            {
                PhoneApplicationService.Current.RaiseActivated();
                completed(result);
            });
        }

        /// <summary>
        /// The answer for the next OK/Cancel message box.
        /// </summary>
        public static void Answer(bool cancel)
        {
            answer = cancel ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }

        public static void Back()
        {
            Input(PhoneApplicationFrame.current.GoBack);
        }

        public static void Tap(string name)
        {
            UIElement element = Find<UIElement>(name);
            Input(element.RaiseTap);
        }

        public static void Button(string text)
        {
            ApplicationBarIconButton button = Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == text)
                ?? throw new ArgumentException("No app bar button " + text);
            Input(button.RaiseClick);
        }

        public static void Drag(string name, double horizontalChange, double verticalChange)
        {
            UIElement element = Find<UIElement>(name);
            Input(() => GestureService.GetGestureListener(element).Drag(element, horizontalChange, verticalChange));
        }

        public static void Pinch(string name, double totalAngleDelta, double distanceRatio)
        {
            UIElement element = Find<UIElement>(name);
            Input(() => GestureService.GetGestureListener(element).Pinch(element, totalAngleDelta, distanceRatio));
        }

        public static void Turn(bool landscape)
        {
            PhoneApplicationPage page = Page;
            Input(() => page.RaiseOrientationChanged(landscape ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp));
        }

        /// <summary>
        /// The named element's properties, with its transform, projection and picture.
        /// </summary>
        public static string Describe(string name)
        {
            return name + ": " + Describe(Find<object>(name));
        }

        private static T Find<T>(string name) where T : class
        {
            return Page.FindName(name) as T ?? throw new ArgumentException("No element " + name);
        }

        private static string Describe(object target)
        {
            StringBuilder text = new StringBuilder(target.GetType().Name);
            foreach (PropertyInfo property in target.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0))
            {
                object value = property.GetValue(target);
                if (value is string || value is Uri || value is ValueType)
                    text.Append(' ').Append(property.Name).Append('=').Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                else if (value is Transform || value is Projection || value is ImageSource)
                    text.Append(' ').Append(property.Name).Append("=(").Append(Describe(value)).Append(')');
            }
            return text.ToString();
        }
    }
}
