using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The start: boot screen, intro, first launch, title menu, quitting.
public class StartTests
{
    [Fact]
    public void BootsThroughTheIntroToTheTitleMenu() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        Assert.Equal(1, Globals.curScreenID);
        TestGame.WaitForScreen(host, 20);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, 2);
        host.Wait(4f);
        // A first launch asks for the language, then the glow, before the menu.
        Assert.Equal(0, Globals.firstLaunchStep);
        host.Press(Key.Enter);
        host.Wait(0.5f);
        host.Press(Key.Enter);
        Assert.Equal(2, Globals.firstLaunchStep);
        TestGame.WaitFor(host, "Play");
    });

    [Fact]
    public void QuitOnTheMenuEndsTheProgram() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        TestGame.ClickText(host, "Quit");
        host.Wait(1f);
        Assert.True(host.Quitting);
    });
}
