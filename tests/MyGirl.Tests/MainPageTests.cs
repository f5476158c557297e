using System.IO.IsolatedStorage;
using Phone;
using Xunit;

// The stand-in's statics are shared by every run, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyGirl.Tests;

// The main page's jobs, each driven through the phone stand-in as a user types them.
public class MainPageTests
{
    // Each test starts from empty isolated storage.
    public MainPageTests() => IsolatedStorageFile.GetUserStoreForApplication().Remove();

    internal static string Run(params string[] lines) => Start([], lines);

    // The start command with these arguments, given these lines as input.
    internal static string Start(string[] args, params string[] lines)
    {
        var output = new StringWriter();
        // The lines, joined with newlines, are read one at a time by the launch loop and by any
        // message box that asks. After the last one the input ends, which closes the app as "back"
        // would.
        Assert.Equal(0, Device.Run(args, new StringReader(string.Join("\n", lines)), output));
        return output.ToString();
    }

    internal static string DaysAgo(int days) => DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd");

    // The screen that the last step showed.
    static string Last(string output) => output[output.LastIndexOf("----\n")..];

    [Fact]
    public void FirstStartShowsOnlyThePrompt()
    {
        // "---- start screen" is not matched by "----\n", so its heading is removed before Last.
        // With no tile pinned, nothing else follows it.
        Assert.Equal($"----\nMY GIRL\nSelect the start date\ndate picker: {DateTime.Now:yyyy-MM-dd}\n[Help]\nmenu: about | reset\n",
            Last(Run().Replace("---- start screen\n", "")));
    }

    [Fact]
    public void PickingAPastDateShowsDayAndRisk()
    {
        Assert.Equal("----\nMY GIRL\nDay: 7\nRisk: Low #24D824\n[Reset]\n[Pin to start]\nmenu: about | reset\n",
            Last(Run("pick " + DaysAgo(6)).Replace("---- start screen\n", "")));
    }

    [Fact]
    public void AFutureDateIsRefusedAndNotStored()
    {
        var output = Run("pick " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
        Assert.Contains("** Error: You can't select future dates", output);
        Assert.Contains("Select the start date", Last(output));
        Assert.DoesNotContain("Day:", Run());
    }

    [Fact]
    public void TheDayAndRiskTurnOnTheirBoundaries()
    {
        // Days elapsed, and the day and band that the page shows for them.
        foreach (var (elapsed, day, risk) in new[]
        {
            (4, 5, "Period #D82424"), (5, 6, "Low #24D824"), (7, 8, "Low #24D824"), (8, 9, "Mild #D2D824"),
            (9, 10, "Mild #D2D824"), (10, 11, "High #FFE900"), (15, 16, "High #FFE900"), (16, 17, "Mild #D2D824"),
            (20, 21, "Mild #D2D824"), (21, 22, "Low #24D824"), (27, 28, "Low #24D824"), (28, 1, "Period #D82424"),
            (30, 3, "Period #D82424"),
        })
        {
            // Cleared on each round: after a pick the page no longer shows the date picker, so the
            // next pick would find nothing to answer it.
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            // The pairs bracket each band's edge. The day is one more than the days elapsed and
            // starts again after 28: 28 elapsed gives day 1, and 30 gives day 3.
            var screen = Last(Run("pick " + DaysAgo(elapsed)));
            Assert.Contains($"Day: {day}\nRisk: {risk}\n", screen);
        }
    }

    [Fact]
    public void TheStoredDateComesBackOnTheNextStart()
    {
        Run("pick " + DaysAgo(12));
        Assert.Contains("Day: 13\nRisk: High #FFE900\n", Run());
    }

    [Fact]
    public void AStoredDateLaterThanNowAsksForANewOne()
    {
        // Written straight to the settings file. Launch reloads the settings, so the app reads a
        // date two days ahead and asks for a new one before its first screen.
        IsolatedStorageSettings.ApplicationSettings["date"] = DateTime.Now.AddDays(2);
        IsolatedStorageSettings.ApplicationSettings.Save();
        var output = Run();
        Assert.StartsWith("** Date Error: Please select a new date\n", output);
        Assert.Contains("Select the start date", output);
        Assert.DoesNotContain("Day:", output);
    }

    [Fact]
    public void HelpAndAboutShowTheirMessages()
    {
        var output = Run("tap Help", "menu about");
        Assert.Contains("** Help: The start date is the first day of her last period\n", output);
        Assert.Contains("** MY GIRL: Version 1.0, 2012\n", output);
    }

    [Fact]
    public void ResetAsksAndOkClearsTheDate()
    {
        Run("pick " + DaysAgo(6));
        // The "ok" line answers the confirmation box, which reads the next line of input.
        var output = Run("tap Reset", "ok");
        Assert.Contains("** Warning: Are you sure you want to delete the current data? (ok/cancel)", output);
        Assert.Contains("Select the start date", Last(output));
        Assert.DoesNotContain("Day:", Run());
    }

    [Fact]
    public void ResetFromTheMenuKeepsAllOnCancelAndAsksNothingWithNoDate()
    {
        Run("pick " + DaysAgo(6));
        Assert.Contains("Day: 7", Last(Run("menu reset", "cancel")));
        Assert.Contains("Day: 7", Run());

        IsolatedStorageFile.GetUserStoreForApplication().Remove();
        // With no stored date, reset from the menu shows no message box at all.
        Assert.DoesNotContain("**", Run("menu reset"));
    }
}
