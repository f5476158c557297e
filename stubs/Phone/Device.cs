// Stand-in for the phone itself: launches the app as the phone does, shows its screen as text, takes touches typed as
// lines, keeps the start screen's tiles and the scheduled tasks, and runs the background agent as the phone's
// scheduler does. Not an emulator: it does the phone's part for MyGirl and no more.
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace Phone;

public static class Device
{
    // The entry point that the app's deployment manifest names.
    const string EntryAssembly = "MyGirl", EntryType = "MyGirl.App";

    // The phone's own file, in the app's isolated storage: pinned tiles, scheduled tasks, the background switch.
    internal const string StateFile = "PhoneState";

    static TextReader input = Console.In;
    static TextWriter output = Console.Out;

    // No arguments: launch the app and take touches from input until "back" or its end.
    // "agent": run the agent for each scheduled task. "background on|off": the phone's switch for the app's agents.
    // Returns 1 when an unhandled exception ended the app or its agent.
    public static int Run(string[] args, TextReader input, TextWriter output)
    {
        (Device.input, Device.output) = (input, output);
        var manifest = XDocument.Load(Assembly.Load(EntryAssembly).GetManifestResourceStream("WMAppManifest.xml"));
        switch (args.FirstOrDefault())
        {
            case "agent":
                return RunAgents(manifest.Descendants("BackgroundServiceAgent").Single());
            case "background":
                Rows.Write(StateFile, Rows.Read(StateFile).Where(row => row[0] != "background").Append(["background", args[1]]));
                return 0;
            default:
                return Launch(manifest.Descendants("DefaultTask").Single().Attribute("NavigationPage").Value);
        }
    }

    static int Launch(string firstPage)
    {
        IsolatedStorageSettings.Reload();
        Activator.CreateInstance(Assembly.Load(EntryAssembly).GetType(EntryType));
        if (!Guard(() => PhoneApplicationService.Current.Launch()) ||
            !Guard(() => PhoneApplicationFrame.Root.Navigate(new Uri("/" + firstPage, UriKind.Relative))))
            return 1;
        Show();
        for (string line; (line = input.ReadLine()?.Trim()) != null && line != "back";)
        {
            if (!Guard(() => Touch(line)))
                return 1;
            Show();
        }
        if (!Guard(() => PhoneApplicationService.Current.Close()))
            return 1;
        IsolatedStorageSettings.ApplicationSettings.Save();
        ShowStart();
        return 0;
    }

    static int RunAgents(XElement agent)
    {
        var tasks = Rows.Read(StateFile).Where(row => row[0] == "task").Select(row => (ScheduledTask)ScheduledActionService.Find(row[1])).ToList();
        if (tasks.Count == 0)
            output.WriteLine("No task is scheduled: no agent runs.");
        foreach (var task in tasks)
        {
            // A new process for the agent, with a plain Application; this thread is its UI thread.
            IsolatedStorageSettings.Reload();
            Deployment.Current = new Deployment();
            new Application();
            ScheduledTaskAgent instance = null;
            if (!Guard(() => instance = (ScheduledTaskAgent)Activator.CreateInstance(
                    Assembly.Load(agent.Attribute("Source").Value).GetType(agent.Attribute("Type").Value))))
                return 1;
            // The phone ends an agent that has not completed after 25 seconds.
            instance.Completed.CancelAfter(TimeSpan.FromSeconds(25));
            bool crashed = false;
            new Thread(() =>
            {
                if (!Guard(() => instance.Invoke(task)))
                {
                    crashed = true;
                    instance.Completed.Cancel();
                }
            }) { IsBackground = true }.Start();
            try
            {
                while (Guard(Deployment.Current.Dispatcher.Queue.Take(instance.Completed.Token)))
                    ;
                return 1;
            }
            catch (OperationCanceledException)
            {
                // Work still queued is dropped with the agent's process.
            }
            if (crashed)
                return 1;
        }
        ShowStart();
        return 0;
    }

    // Runs the app's code; an exception that escapes it is raised as Application.UnhandledException and, unless a
    // handler marks it handled, ends the app.
    static bool Guard(Action code)
    {
        try
        {
            code();
            return true;
        }
        catch (Exception e)
        {
            e = e is TargetInvocationException { InnerException: { } inner } ? inner : e;
            if (Application.Current.Handle(e))
                return true;
            output.WriteLine($"The app closed: unhandled {e.GetType().Name}: {e.Message}");
            return false;
        }
    }

    static PhoneApplicationPage Page => (Application.Current.RootVisual as PhoneApplicationFrame)?.Content as PhoneApplicationPage;

    // "tap <button text>", "pick <yyyy-MM-dd>" or "menu <item text>", on what the screen shows.
    static void Touch(string line)
    {
        var words = line.Split(' ', 2);
        var what = words.ElementAtOrDefault(1);
        var shown = Visible(Page).ToList();
        if (words[0] == "tap" && shown.OfType<Button>().FirstOrDefault(b => b.Content as string == what) is { } button)
            button.OnClick();
        else if (words[0] == "pick" && shown.OfType<DatePicker>().FirstOrDefault() is { } picker && DateTime.TryParse(what, out var date))
            picker.Pick(date);
        else if (words[0] == "menu" && Page?.ApplicationBar?.MenuItems.OfType<ApplicationBarMenuItem>().FirstOrDefault(m => m.Text == what) is { } item)
            item.OnClick();
        else
            output.WriteLine("Nothing on the screen answers: " + line);
    }

    // The element and, unless it is collapsed, what it holds that is not.
    static IEnumerable<object> Visible(object element) => element is null or UIElement { Visibility: Visibility.Collapsed }
        ? []
        : element switch
        {
            Panel panel => panel.Children.SelectMany(Visible).Prepend(panel),
            PhoneApplicationPage page => Visible(page.Content).Prepend(page),
            _ => [element],
        };

    static void Show()
    {
        output.WriteLine("----");
        foreach (var line in Lines(Page))
            output.WriteLine(line);
        if (Page?.ApplicationBar is { } bar)
            output.WriteLine("menu: " + string.Join(" | ", bar.MenuItems.OfType<ApplicationBarMenuItem>().Select(m => m.Text)));
    }

    // The screen's lines: a horizontal panel's texts on one line, a panel's background as #RRGGBB.
    static IEnumerable<string> Lines(object element) => element switch
    {
        null or UIElement { Visibility: Visibility.Collapsed } => [],
        StackPanel { Orientation: Orientation.Horizontal } panel => [string.Join(" ", panel.Children.SelectMany(Lines).Append(Hex(panel.Background)).Where(s => s != ""))],
        Panel panel => panel.Children.SelectMany(Lines).Prepend(Hex(panel.Background)).Where(s => s != ""),
        PhoneApplicationPage page => Lines(page.Content),
        TextBlock text => [text.Text],
        Button button => [$"[{button.Content}]"],
        DatePicker picker => [$"date picker: {picker.Value:yyyy-MM-dd}"],
        _ => [],
    };

    static string Hex(Brush brush) => brush is SolidColorBrush { Color: var c } ? $"#{c.R:X2}{c.G:X2}{c.B:X2}" : "";

    static void ShowStart()
    {
        output.WriteLine("---- start screen");
        foreach (var tile in Rows.Read(StateFile).Where(row => row[0] == "tile"))
            output.WriteLine($"tile {tile[1]} {tile[2]}");
    }

    // MessageBox.Show: prints the caption and text; OKCancel reads the answer, "ok" or "cancel", as the next line.
    internal static MessageBoxResult Ask(string caption, string text, bool okCancel)
    {
        output.WriteLine($"** {caption}: {text}" + (okCancel ? " (ok/cancel)" : ""));
        return !okCancel || input.ReadLine()?.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
    }
}

// Rows of tab-separated fields in a file of the app's isolated storage: how the stand-in keeps what the phone keeps.
static class Rows
{
    internal static List<string[]> Read(string file)
    {
        using var store = IsolatedStorageFile.GetUserStoreForApplication();
        if (!store.FileExists(file))
            return [];
        using var reader = new StreamReader(store.OpenFile(file, FileMode.Open));
        return reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split('\t')).ToList();
    }

    internal static void Write(string file, IEnumerable<string[]> rows)
    {
        var text = string.Concat(rows.Select(row => string.Join('\t', row) + "\n"));
        using var store = IsolatedStorageFile.GetUserStoreForApplication();
        using var writer = new StreamWriter(store.OpenFile(file, FileMode.Create));
        writer.Write(text);
    }
}
