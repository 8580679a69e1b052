// Stand-in for the UWP XAML host (Windows.UI.Xaml and its Controls and Navigation, Windows.UI.Core,
// Windows.ApplicationModel and its Activation, Windows.Globalization): the console is the app's window.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml
{
    public class Application
    {
        static Application current;

        protected Application()
        {
            current = this;
        }

        public DebugSettings DebugSettings { get; } = new DebugSettings();

        public event EventHandler<SuspendingEventArgs> Suspending;

        /// <summary>
        /// Creates the app, launches it with the command line, runs until Ctrl+C, then suspends it.
        /// </summary>
        public static void Start(Action<object> callback)
        {
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            Window.Current = new Window();
            // The initialization callback gets null here, where UWP passes it an
            // ApplicationInitializationCallbackParams object.
            callback(null);
            var app = current;
            app.OnLaunched(new LaunchActivatedEventArgs { Arguments = string.Join(" ", Environment.GetCommandLineArgs()[1..]) });
            stop.Wait();
            app.Suspending?.Invoke(app, new SuspendingEventArgs());
        }

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        /// <summary>
        /// Loads the .xaml beside the program: its root's element becomes the page's Content,
        /// and each x:Name sets the component's field of that name.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var root = XElement.Load(Path.Combine(AppContext.BaseDirectory, resourceLocator.AbsolutePath.TrimStart('/')));
            foreach (var element in root.Elements())
            {
                ((Page)component).Content = Create(element, component);
            }
        }

        static UIElement Create(XElement element, object component)
        {
            var control = (UIElement)Activator.CreateInstance(Type.GetType("Windows.UI.Xaml.Controls." + element.Name.LocalName, true));
            var name = (string)element.Attribute(XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml") + "Name");
            if (name != null)
            {
                component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, control);
            }
            foreach (var child in element.Elements())
            {
                ((StackPanel)control).Children.Add(Create(child, component));
            }
            return control;
        }
    }

    public class DebugSettings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class UIElement
    {
    }

    public class Window
    {
        public static Window Current { get; internal set; }

        public UIElement Content { get; set; }

        /// <summary>
        /// Does nothing here, while UWP shows and focuses the window.
        /// </summary>
        public void Activate()
        {
        }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public class Frame : UIElement
    {
        public string Language { get; set; }

        public object Content { get; set; }

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Type sourcePageType, object parameter)
        {
            try
            {
                Content = Activator.CreateInstance(sourcePageType);
                return true;
            }
            catch (Exception)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs { SourcePageType = sourcePageType });
                return false;
            }
        }
    }

    public class Page : UIElement
    {
        public UIElement Content { get; set; }

        public CoreDispatcher Dispatcher { get; } = new CoreDispatcher();
    }

    public class StackPanel : UIElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class TextBlock : UIElement
    {
        string text;

        /// <summary>
        /// Each text given is shown on a line of its own on standard output.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; Console.WriteLine(value); }
        }
    }
}

namespace Windows.UI.Xaml.Navigation
{
    public class NavigationFailedEventArgs : EventArgs
    {
        public Type SourcePageType { get; set; }
    }
}

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority
    {
        Normal
    }

    public class CoreDispatcher
    {
        public Task RunAsync(CoreDispatcherPriority priority, Action agileCallback)
        {
            // Runs the callback at once on the calling thread and returns a finished task, while
            // UWP queues it to run later on the window's UI thread.
            agileCallback();
            return Task.CompletedTask;
        }
    }
}

namespace Windows.ApplicationModel
{
    public class SuspendingEventArgs : EventArgs
    {
        public SuspendingOperation SuspendingOperation { get; } = new SuspendingOperation();
    }

    public class SuspendingOperation
    {
        public SuspendingDeferral GetDeferral()
        {
            return new SuspendingDeferral();
        }
    }

    public class SuspendingDeferral
    {
        /// <summary>
        /// Does nothing here, while in UWP completing the deferral lets suspension go ahead.
        /// </summary>
        public void Complete()
        {
        }
    }
}

namespace Windows.ApplicationModel.Activation
{
    public class LaunchActivatedEventArgs
    {
        public string Arguments { get; set; }
    }
}

namespace Windows.Globalization
{
    public static class ApplicationLanguages
    {
        public static IReadOnlyList<string> Languages
        {
            // Gives only the current UI culture's name, while UWP gives the app's ranked list of
            // user languages.
            get { return new[] { CultureInfo.CurrentUICulture.Name }; }
        }
    }
}
