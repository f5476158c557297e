// Stand-in for the phone's Silverlight (System.Windows and below): the types and members that MyGirl and its
// agent call, enough for their code to run on the phone stand-in (Device.cs). Not the real Silverlight.
using System.Collections;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using SkiaSharp;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        // The names that the XAML loaded into this element gives with x:Name.
        internal readonly Dictionary<string, object> Names = new();

        public object FindName(string name) => Names.GetValueOrDefault(name);
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool isTerminating) => ExceptionObject = ex;

        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application() => Current = this;

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) => Phone.Xaml.Load(component, resourceLocator);

        // Raises UnhandledException; true when a handler marked it handled, so the app goes on.
        internal bool Handle(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e, true);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; } = new();
        public Dispatcher Dispatcher { get; } = new();
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) =>
            Phone.Device.Ask(caption, messageBoxText, button == MessageBoxButton.OKCancel);
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        // Run in order by the thread that the device makes the UI thread.
        internal readonly BlockingCollection<Action> Queue = new();

        public void BeginInvoke(Action a) => Queue.Add(a);
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Panel : FrameworkElement
    {
        public Brush Background { get; set; }
        public List<UIElement> Children { get; } = new();
    }

    public class Grid : Panel { }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }

        public event RoutedEventHandler Click;

        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class Image : FrameworkElement { }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new() { A = a, R = r, G = g, B = b };
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) => Color = color;

        public Color Color { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }

        // Premultiplied ARGB, one int a pixel, row by row.
        public int[] Pixels { get; }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            // An ARGB int lies in memory as B, G, R, A on the little-endian machines that .NET runs on.
            using var source = new SKBitmap(new SKImageInfo(bitmap.PixelWidth, bitmap.PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(bitmap.Pixels, 0, source.GetPixels(), bitmap.Pixels.Length);
            using var target = source.Resize(new SKImageInfo(targetWidth, targetHeight), SKSamplingOptions.Default);
            target.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        // The file in the app's isolated storage that holds the settings between runs, as on the phone.
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values = new();

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        public object this[string key]
        {
            get => values[key];
            set => values[key] = value;
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public void Add(string key, object value) => values.Add(key, value);

        // A string is kept as it is, a DateTime as its ticks.
        public void Save() => Phone.Rows.Write(FileName, values.Select(pair => pair.Value is DateTime date
            ? new[] { pair.Key, "DateTime", date.Ticks.ToString() }
            : new[] { pair.Key, "String", pair.Value.ToString() }));

        // A new process of the app, or of its agent, reads the file again.
        internal static void Reload() => applicationSettings = null;

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            foreach (var row in Phone.Rows.Read(FileName))
                settings.values[row[0]] = row[1] == "DateTime" ? new DateTime(long.Parse(row[2])) : row[2];
            return settings;
        }
    }
}
