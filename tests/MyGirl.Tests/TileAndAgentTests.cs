/*
 * Tests for pinning a tile, resetting the app and the background agent's run. Each test drives the
 * app through Run and Start from MainPageTests, then checks the agent's scheduled action, the tile
 * colour taken from the last start screen in the text output, and the colour of tile.jpg in
 * isolated storage.
 */
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using SkiaSharp;
using Xunit;
using static MyGirl.Tests.MainPageTests;

namespace MyGirl.Tests;

// Pin to start, reset with a tile pinned, and the background agent's run, through the phone stand-in.
public class TileAndAgentTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this wipes stored settings and the tile image
    /// before each one.
    /// </summary>
    public TileAndAgentTests() => IsolatedStorageFile.GetUserStoreForApplication().Remove();

    // The colour of the one tile on the start screen that the output ends with.
    static string TileColour(string output) =>
        Regex.Match(output[output.LastIndexOf("---- start screen")..], @"^tile /MainPage\.xaml\?ID=\d+ #(\w{6})\n\z", RegexOptions.Multiline).Groups[1].Value;

    // JPEG is lossy: a decoded channel may be one or two off.
    static void AssertColour(string expected, string actual)
    {
        Assert.Equal(6, actual.Length);
        // Compares each two-digit hex channel in turn: "FEE802" against "FFE900" differs by -1, -1
        // and 2, which passes.
        for (int i = 0; i < 6; i += 2)
            Assert.InRange(Convert.ToInt32(actual.Substring(i, 2), 16) - Convert.ToInt32(expected.Substring(i, 2), 16), -2, 2);
    }

    // The colour of tile.jpg, which must be a 173x173 image of one colour.
    static string ImageColour()
    {
        using var bitmap = SKBitmap.Decode(IsolatedStorageFile.GetUserStoreForApplication().OpenFile("/Shared/ShellContent/tile.jpg", FileMode.Open));
        Assert.Equal((173, 173), (bitmap.Width, bitmap.Height));
        // Only the bottom-left pixel is read; X2 gives uppercase hex, the same form TileColour
        // returns.
        var c = bitmap.GetPixel(0, 172);
        return $"{c.Red:X2}{c.Green:X2}{c.Blue:X2}";
    }

    static void MoveStoredDate(int daysAgo)
    {
        // Save writes the setting to storage so the next Start or Run picks up the changed date.
        IsolatedStorageSettings.ApplicationSettings["date"] = DateTime.Today.AddDays(-daysAgo);
        IsolatedStorageSettings.ApplicationSettings.Save();
    }

    [Fact]
    public void PinToStartPinsATileInTodaysColourAndSchedulesTheAgent()
    {
        var output = Run("pick " + DaysAgo(12), "tap Pin to start");
        AssertColour("FFE900", TileColour(output));
        AssertColour("FFE900", ImageColour());
        // Only the screen after the last separator counts, since earlier screens showed the
        // button.
        Assert.DoesNotContain("[Pin to start]", output[output.LastIndexOf("----\n")..]);
        Assert.NotNull(ScheduledActionService.Find("PeriodicAgent"));
        // A later launch still hides the button once a tile is pinned.
        Assert.DoesNotContain("[Pin to start]", Run());
    }

    [Fact]
    public void WithBackgroundTasksOffTheTileIsPinnedAndTheUserIsTold()
    {
        Start(["background", "off"]);
        var output = Run("pick " + DaysAgo(12), "tap Pin to start");
        Assert.Contains("** : Background agents for this application have been disabled by the user.", output);
        AssertColour("FFE900", TileColour(output));
        Assert.Null(ScheduledActionService.Find("PeriodicAgent"));
    }

    [Fact]
    public void ResetRemovesTheTileAndTheAgent()
    {
        Run("pick " + DaysAgo(12), "tap Pin to start");
        var output = Run("tap Reset", "ok");
        Assert.EndsWith("---- start screen\n", output);
        Assert.Null(ScheduledActionService.Find("PeriodicAgent"));
    }

    [Fact]
    public void TheAgentRepaintsThePinnedTileForTheNewDay()
    {
        AssertColour("D82424", TileColour(Run("pick " + DaysAgo(4), "tap Pin to start")));
        // The same pin, two days older, gives the agent a new colour to paint.
        MoveStoredDate(6);
        AssertColour("24D824", TileColour(Start(["agent"])));
        AssertColour("24D824", ImageColour());
    }

    [Fact]
    public void TheAgentCompletesWithNoTilePinned()
    {
        Run("pick " + DaysAgo(4), "tap Pin to start");
        // Removing the tile directly leaves the agent scheduled but with nothing to update.
        ShellTile.ActiveTiles.Single().Delete();
        Assert.EndsWith("---- start screen\n", Start(["agent"]));
        Assert.Empty(ShellTile.ActiveTiles);
    }
}
