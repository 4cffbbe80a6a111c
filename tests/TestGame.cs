using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

/// <summary>
/// Boots the game through the host's start (the same path Program.cs takes), in a fresh data folder.
/// The game keeps its state in statics, as under Unity, where one process plays one game, so a test
/// that boots it runs its body in a process of its own (Isolated.Run).
/// </summary>
public static class TestGame
{
    public static string RepoRoot([CallerFilePath] string here = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), ".."));
    }

    /// <summary>Boots the game; with a data folder, the saves and settings there are kept.</summary>
    public static GameHost Boot(string dataDir = null, params (string, string)[] settings)
    {
        dataDir ??= Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        GameHost host = new GameHost(dataDir, Path.Combine(RepoRoot(), "Resources"));
        host.output = TextWriter.Null;
        foreach (var (k, v) in settings) host.sceneSettings[k] = v;
        host.Start();
        return host;
    }

    /// <summary>Waits (in game time) until the screen holds the text; fails after the limit.</summary>
    public static void WaitFor(GameHost host, string text, float seconds = 20f)
    {
        int frames = (int)(seconds * host.fps);
        for (int i = 0; i < frames; i++)
        {
            if (host.ScreenText().Contains(text)) return;
            host.Frame();
        }
        Assert.Fail("'" + text + "' did not appear on screen " + Globals.curScreenID + ":\n" + host.ScreenText());
    }

    public static void WaitForScreen(GameHost host, int id, float seconds = 20f)
    {
        int frames = (int)(seconds * host.fps);
        for (int i = 0; i < frames && Globals.curScreenID != id; i++) host.Frame();
        Assert.True(Globals.curScreenID == id, "screen " + id + " not reached; at " + Globals.curScreenID + ":\n" + host.ScreenText());
    }

    /// <summary>
    /// Clicks the button whose caption holds the text (its box, since swaying captions may print
    /// with a glyph missing), else the middle of the first place the screen shows the text.
    /// </summary>
    public static void ClickText(GameHost host, string text)
    {
        Button b = Globals.curScreen.buttons.Find(x => x.enabled && x.strID != null && Globals.strings.data.ContainsKey(x.strID) && Globals.S(x.strID).Contains(text));
        if (b != null)
        {
            float y = b.top + (b.y - b.crY) + 1 - b.rows * 0.5f;
            host.Click(b.left + (b.x - b.crX) + b.cols * 0.5f, GameHost.ROWS - 0.5f - y);
            return;
        }
        string[] rows = host.ScreenText().Split('\n');
        for (int r = 0; r < rows.Length; r++)
        {
            int c = rows[r].IndexOf(text);
            if (c >= 0) { host.Click(c + text.Length / 2, r); return; }
        }
        Assert.Fail("'" + text + "' is not on screen " + Globals.curScreenID + ":\n" + host.ScreenText());
    }

    /// <summary>Boot, intro (skipped with Esc), first-launch steps, to the title menu.</summary>
    public static GameHost ToTitle(string dataDir = null)
    {
        GameHost host = Boot(dataDir);
        WaitForScreen(host, 20);
        host.Wait(0.5f);
        host.Press(UnityEngine.InputSystem.Key.Escape);
        WaitForScreen(host, 2);
        host.Wait(4f);
        if (Globals.firstLaunchStep != 2)
        {
            host.Press(UnityEngine.InputSystem.Key.Enter);
            host.Wait(0.5f);
            host.Press(UnityEngine.InputSystem.Key.Enter);
        }
        WaitFor(host, "Play");
        return host;
    }
}
