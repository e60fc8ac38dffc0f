/*
 * Checks the example end to end by matching parts of its printed line, so the expected texts
 * follow the launcher's print format. The overlay test screenshots the screen with ImageMagick's
 * import, and the last test reads ControllerGameExtension's private static debugList by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SOLDANIX.Terraria;
using Terraria;
using Xunit;

// Runs the built example as a user does and reads its line (with the culture given, C by default); the last test
// joins the extension to a game in this process. One class, so the tests run one at a time.
public class ExampleTests
{
    /// <summary>
    /// LC_ALL is set only for the child process, which gives it the culture that the de_DE run
    /// below uses.
    /// </summary>
    private static Process Start(string args, string culture = "C.UTF-8") {
        return Process.Start(new ProcessStartInfo("dotnet", "Example.dll " + args) {
            WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, Environment = {["LC_ALL"] = culture}
        });
    }

    /// <summary>
    /// Reads the first line, the one printed on the tenth update, then waits for the exit that
    /// follows it when debug is not given.
    /// </summary>
    private static string Run(string args, string culture = "C.UTF-8") {
        using var example = Start(args, culture);
        var line = example.StandardOutput.ReadLine();
        example.WaitForExit();
        return line;
    }

    [Fact]
    public void PadButtonsAreTheGameKeys() {
        Assert.StartsWith("keys=Escape,Space,A,H ", Run("DPadLeft A LeftStick Start"));
    }

    [Fact]
    public void ItemButtonSelectsItsSlotAndUsesIt() {
        Assert.Contains(" item=1 use=True left=Pressed right=Released ", Run("Y"));
        Assert.Contains(" item=0 use=True left=Pressed right=Pressed ", Run("X"));
    }

    [Fact]
    public void RightStickAimsFromTheScreenCentre() {
        // On the 800x600 screen the centre is 400,300, so a full right stick puts the mouse 28
        // pixels to its right.
        Assert.EndsWith(" mouse=428,300", Run("Right=1,0"));
    }

    [Fact]
    public void LeftStickMovesAndAimsWhileTheRightRests() {
        var line = Run("Left=0,1");
        Assert.StartsWith("keys=W ", line);
        Assert.EndsWith(" mouse=400,272", line);
    }

    [Fact]
    public void LeftTriggerScalesTheAimByTheStickDistance() {
        // With LeftTrigger, a full stick lands 336 pixels from the centre and half a stick lands
        // 107. The second run reads 0.5 under a German culture, whose decimal separator is a
        // comma.
        Assert.EndsWith(" mouse=736,300", Run("LeftTrigger Right=1,0"));
        Assert.EndsWith(" mouse=507,300", Run("LeftTrigger Right=0.5,0", "de_DE.UTF-8"));
    }

    [Fact]
    public void NoPadPressesAndUsesNothing() {
        Assert.StartsWith("keys= item=0 use=False left=Released right=Released ", Run(""));
    }

    // The brightest pixel, 0 to 1, of the overlay's area: 100,300 in the window that Xvfb's screen centres at 112,84.
    private static double OverlayBrightness(string args) {
        using var example = Start(args);
        example.StandardOutput.ReadLine();
        // The debug flag keeps the game running after its line, so the window has time to draw
        // frames before the capture.
        Thread.Sleep(1000);
        using var import = Process.Start(new ProcessStartInfo("import", "-window root -crop 200x100+212+384 -format %[fx:maxima] info:") {
            RedirectStandardOutput = true
        });
        var brightness = double.Parse(import.StandardOutput.ReadToEnd(), CultureInfo.InvariantCulture);
        example.Kill();
        example.WaitForExit();
        return brightness;
    }

    [Fact]
    public void DebugOverlayShowsThePadReadingsOnlyWithAPad() {
        Assert.True(OverlayBrightness("debug X") > 0.5);
        // With no pad, the overlay draws nothing and the area stays black.
        Assert.Equal(0, OverlayBrightness("debug"));
    }

    [Fact]
    public void DebugTextIsDroppedEachDrawWithTheOverlayOff() {
        using var game = new Main();
        var extension = new ControllerGameExtension();
        extension.Initialize(game);
        Keyboard.GetState();
        extension.Draw(new GameTime());
        var debugList = typeof (ControllerGameExtension).GetField("debugList", BindingFlags.NonPublic | BindingFlags.Static);
        // isDebug is never set here, so after one Draw the list must be empty.
        Assert.Empty((List<string>) debugList.GetValue(null));
    }
}
