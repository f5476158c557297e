// Stand-in for the phone SDK and its toolkit (Microsoft.Phone.*): the types and members that MyGirl and its agent
// call. Tiles, scheduled tasks and the background switch are kept in the file Phone.Device.StateFile, as the phone
// keeps them between runs. Not the real SDK.
using System.Collections;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Phone;
using SkiaSharp;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public UIElement Content { get; set; }
        public ApplicationBar ApplicationBar { get; set; }
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        public PhoneApplicationFrame() => Root = this;

        // The frame that the phone navigates to the first page.
        internal static PhoneApplicationFrame Root { get; private set; }

        public object Content { get; private set; }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // Creates the page whose XAML, in the app's assembly, names it with x:Class.
        public bool Navigate(Uri source)
        {
            var app = Application.Current.GetType().Assembly;
            var xaml = Xaml.Read(app, source.OriginalString.Split('?')[0].TrimStart('/'));
            var page = xaml?.Root.Attribute(Xaml.X + "Class") is { } name ? app.GetType(name.Value) : null;
            if (page == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            Content = Activator.CreateInstance(page);
            Navigated?.Invoke(this, new NavigationEventArgs());
            return true;
        }
    }

    public class DatePicker : FrameworkElement
    {
        public DateTime? Value { get; set; } = DateTime.Now;

        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;

        internal void Pick(DateTime date)
        {
            Value = date;
            ValueChanged?.Invoke(this, new DateTimeValueChangedEventArgs());
        }
    }

    public class DateTimeValueChangedEventArgs : EventArgs { }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() => Current = this;

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Activated and Deactivated are never raised in this stub; the phone raises them when the
        /// user leaves the app and comes back to it.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());

        internal void Close() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class ApplicationBar
    {
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }

        public event EventHandler Click;

        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
    }

    // A pinned tile is kept as a row: "tile", its NavigationUri, and its colour as #RRGGBB.
    public class ShellTile
    {
        ShellTile(Uri navigationUri) => NavigationUri = navigationUri;

        /// <summary>
        /// Only the rows of pinned tiles come back in this stub; on the phone, ActiveTiles always
        /// starts with the app's own primary tile, whether or not it is pinned.
        /// </summary>
        public static IEnumerable<ShellTile> ActiveTiles =>
            Rows.Read(Device.StateFile).Where(row => row[0] == "tile").Select(row => new ShellTile(new Uri(row[1], UriKind.Relative))).ToList();

        public Uri NavigationUri { get; }

        /// <summary>
        /// On the phone, creating a tile leaves the app for the start screen; this stub only adds
        /// the row, and the app goes on running.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            var rows = Rows.Read(Device.StateFile);
            if (rows.Any(row => IsTile(row, navigationUri)))
                throw new InvalidOperationException("Tiles can only be created once for a NavigationUri");
            rows.Add(["tile", navigationUri.OriginalString, Colour(initialData)]);
            Rows.Write(Device.StateFile, rows);
        }

        public void Update(ShellTileData data) =>
            Rows.Write(Device.StateFile, Rows.Read(Device.StateFile).Select(row => IsTile(row, NavigationUri) ? ["tile", row[1], Colour(data)] : row));

        public void Delete() => Rows.Write(Device.StateFile, Rows.Read(Device.StateFile).Where(row => !IsTile(row, NavigationUri)));

        static bool IsTile(string[] row, Uri navigationUri) => row[0] == "tile" && row[1] == navigationUri.OriginalString;

        // The phone takes the background image as the file is now, and shows its colour (the middle pixel).
        static string Colour(ShellTileData data)
        {
            if ((data as StandardTileData)?.BackgroundImage?.OriginalString is not { } image || !image.StartsWith("isostore:"))
                return "";
            var path = image["isostore:".Length..];
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(path))
                return "";
            using var file = store.OpenFile(path, FileMode.Open);
            using var bitmap = SKBitmap.Decode(file);
            var c = bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
            return $"#{c.Red:X2}{c.Green:X2}{c.Blue:X2}";
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name) => Name = name;

        public string Name { get; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }

        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name) { }
    }

    public class SchedulerServiceException : Exception { }

    // A scheduled task is kept as a row: "task", its name and its description.
    public static class ScheduledActionService
    {
        public static ScheduledAction Find(string name) => Rows.Read(Device.StateFile)
            .Where(row => row[0] == "task" && row[1] == name).Select(row => new PeriodicTask(row[1]) { Description = row[2] }).FirstOrDefault();

        /// <summary>
        /// Unlike the phone, which throws when an action of the same name is already scheduled,
        /// this stub adds a second row with that name.
        /// </summary>
        public static void Add(ScheduledAction action)
        {
            var rows = Rows.Read(Device.StateFile);
            if (rows.Any(row => row[0] == "background" && row[1] == "off"))
                throw new InvalidOperationException("BNS Error: The action is disabled");
            rows.Add(["task", action.Name, ((ScheduledTask)action).Description]);
            Rows.Write(Device.StateFile, rows);
        }

        public static void Remove(string name)
        {
            var rows = Rows.Read(Device.StateFile);
            if (rows.RemoveAll(row => row[0] == "task" && row[1] == name) == 0)
                throw new InvalidOperationException("No ScheduledAction named " + name);
            Rows.Write(Device.StateFile, rows);
        }
    }

    public abstract class ScheduledTaskAgent
    {
        // Cancelled by NotifyComplete, which ends the agent's run.
        internal readonly CancellationTokenSource Completed = new();

        protected abstract void OnInvoke(ScheduledTask task);

        protected void NotifyComplete() => Completed.Cancel();

        internal void Invoke(ScheduledTask task) => OnInvoke(task);
    }
}
