using System;
using System.Diagnostics;
using Xunit;

// Runs the built example as a user does and reads its line. One class, so the tests run one at a time.
public class ExampleTests
{
    private static Process Start(string args) {
        return Process.Start(new ProcessStartInfo("dotnet", "Example.dll " + args) {
            WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true
        });
    }

    private static string Run(string args) {
        using var example = Start(args);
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
        Assert.EndsWith(" mouse=736,300", Run("LeftTrigger Right=1,0"));
    }

    [Fact]
    public void NoPadPressesAndUsesNothing() {
        Assert.StartsWith("keys= item=0 use=False left=Released right=Released ", Run(""));
    }
}
