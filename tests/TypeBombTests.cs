using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The type bomb (screen 22): given by the second data centre, opened in battle, decorated with
// characters, deployed on the bosses made of the same characters.
public class TypeBombTests
{
    /// <summary>Beyond the highway, the second data centre's download taken.</summary>
    static GameHost ToBomb(string dataDir = null)
    {
        GameHost host = RoadPlay.ToMapAfterSea(dataDir);
        MapPlay.TravelTo(host, "locnameHighway");
        MapPlay.WinHighway(host);
        MapPlay.TravelTo(host, "locnameTXT2");
        MapPlay.Open(host);
        Assert.False(Globals.typeBombActivated);
        host.Press(Key.Enter);
        host.Wait(3f);
        Assert.True(Globals.typeBombActivated);
        host.Press(Key.Escape);
        host.Wait(1f);
        return host;
    }

    /// <summary>The context the Input System hands a stick's callbacks (the host has no gamepad).</summary>
    static InputAction.CallbackContext Stick(InputActionPhase phase, Vector2 v)
    {
        return (InputAction.CallbackContext)Activator.CreateInstance(typeof(InputAction.CallbackContext),
            BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { phase, v }, null);
    }

    [Fact]
    public void TheDataCentresBombIsDecoratedInBattleAndDeployedOnTheBugsOfItsGlyphs() => Isolated.Run(() =>
    {
        // The second data centre's download activates the bomb.
        GameHost host = ToBomb();
        MapPlay.TravelTo(host, "locnameForest");
        RoadPlay.EnterBattle(host, Globals.SCREEN_BATTLEFOREST);
        BattleController bc = RoadPlay.Battle;
        List<Boss> bugs = new List<Boss>(bc.bosses);
        Assert.Equal(3, bugs.Count);
        Assert.True(RoadPlay.PlayerTurn(bc));
        // Its icon sits in the top right corner of the battle; a click opens it, Esc goes back.
        Assert.True(MapPlay.Shows(host, Globals.S("lblTypeBomb")));
        host.Click(Globals.typeBombLeft + 4, 29 - Globals.typeBombTop);
        TestGame.WaitForScreen(host, 22, 1f);
        host.Wait(0.5f);
        Assert.True(MapPlay.Shows(host, Globals.S("btnDeployBomb")));
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLEFOREST, 1f);
        Assert.True(RoadPlay.PlayerTurn(bc));

        // Delete opens it too. The edit cursor starts on the bomb's first cell (row 7, column 0).
        host.Press(Key.Delete);
        TestGame.WaitForScreen(host, 22, 1f);
        host.Wait(0.3f);
        // The character table's title and its keys fit the right edge.
        Assert.True(MapPlay.Shows(host, Globals.S("lblHintCharType1") + ":"));
        Assert.True(MapPlay.Shows(host, Globals.S("lblHintCharType2") + "=>A"));
        ScreenTypeBomb editor = (ScreenTypeBomb)Globals.screens[22];
        TypeBomb bomb = editor.typeBomb;
        // The small bugs' characters, each as often as a bug has it.
        string glyphs = "";
        foreach (KeyValuePair<char, int> g in bugs[0].GetChars()) glyphs += new string(g.Key, g.Value);
        Assert.True(glyphs.Length <= 32 && glyphs.IndexOf('#') < 0);
        string row7 = glyphs.Substring(0, glyphs.Length / 2), row8 = glyphs.Substring(glyphs.Length / 2);
        // Typing fills cells left to right; Down goes a row lower, Home to its start.
        host.Type(row7);
        host.Press(Key.DownArrow);
        host.Press(Key.Home);
        host.Type(row8);
        for (int i = 0; i < row7.Length; i++) Assert.Equal(row7[i], bomb.codes[7, i]);
        for (int i = 0; i < row8.Length; i++) Assert.Equal(row8[i], bomb.codes[8, i]);
        int x = row8.Length;
        // PgUp takes the next colour of the palette for what is typed next, PgDn the one before.
        host.Press(Key.PageUp);
        host.Type("#");
        Assert.Equal('#', bomb.codes[8, x]);
        Assert.Equal(editor.indexedColors[1], bomb.colors[8, x]);
        Assert.Equal(editor.indexedColors[0], bomb.colors[8, x - 1]);
        host.Press(Key.PageDown);
        host.Type("#");
        Assert.Equal(editor.indexedColors[0], bomb.colors[8, x + 1]);
        // Ctrl+arrows walk the character table instead (a column holds 12 codes); nothing is typed.
        char c = editor.charUnderCursor;
        host.Hold(Key.LeftCtrl);
        host.Press(Key.RightArrow);
        host.Release(Key.LeftCtrl);
        Assert.Equal(c + 12, editor.charUnderCursor);
        Assert.Equal('.', bomb.codes[8, x + 2]);
        // So does the gamepad's stick: pushed from rest it sends Started and Performed in one frame.
        Globals.controlsInput.OnMoveStick(Stick(InputActionPhase.Started, Vector2.right));
        Globals.controlsInput.OnMoveStick(Stick(InputActionPhase.Performed, Vector2.right));
        host.Frame();
        Assert.Equal(c + 24, editor.charUnderCursor);

        // Deploy (Insert): all of a bug's characters on the bomb are 120 % of its health.
        host.Press(Key.Insert);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLEFOREST, 1f);
        host.Frames(2);
        foreach (Boss b in bugs) Assert.True(b.iAmDead);
        Assert.Empty(bc.bosses);
        // Once per battle: the icon is gone and Delete opens nothing.
        host.Wait(0.5f);
        Assert.False(MapPlay.Shows(host, Globals.S("lblTypeBomb")));
        RoadPlay.PlayUntil(host, () => RoadPlay.PlayerTurn(bc), 20f, Key.K);
        host.Press(Key.Delete);
        host.Frames(3);
        Assert.Equal(Globals.SCREEN_BATTLEFOREST, Globals.curScreenID);
    });

    static string Dir()
    {
        return Path.Combine(Path.GetTempPath(), "game-save-tests", "typebomb");
    }

    [Fact]
    public void TheBombOutlivesASaveAndContinue()
    {
        // A game saved by the map's menu once the bomb is downloaded, and quit.
        Isolated.Run(() =>
        {
            if (Directory.Exists(Dir())) Directory.Delete(Dir(), true);
            GameHost host = ToBomb(Dir());
            host.Press(Key.M);
            TestGame.WaitForScreen(host, 2);
            host.Wait(1f);
            TestGame.ClickText(host, "Quit");
            Assert.True(host.Quitting);
        });
        // The next start: Continue; in the forest Delete opens the bomb.
        Isolated.Run(() =>
        {
            GameHost host = TestGame.Boot(Dir());
            TestGame.WaitForScreen(host, 20);
            TestGame.WaitFor(host, "Continue");
            TestGame.ClickText(host, "Continue");
            host.Wait(0.5f);
            host.Press(Key.Escape);
            TestGame.WaitForScreen(host, 2);
            host.Wait(4f);
            host.Press(Key.P);
            TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
            host.Wait(2f);
            Assert.True(Globals.miniDialogFlags["DATA_CENTER2_DOWNLOADED"]);
            MapPlay.TravelTo(host, "locnameForest");
            RoadPlay.EnterBattle(host, Globals.SCREEN_BATTLEFOREST);
            Assert.True(MapPlay.Shows(host, Globals.S("lblTypeBomb")));
            host.Press(Key.Delete);
            TestGame.WaitForScreen(host, 22, 1f);
        });
    }

    /// <summary>A bomb of one row of n cells, all typed with the text's characters in turn.</summary>
    static TypeBomb Bomb(int n, string text)
    {
        TypeBomb tb = new TypeBomb(new string[] { new string('1', n), new string(' ', n) });
        for (int i = 0; i < n && i < text.Length; i++) tb.TypeChar(i, 0, text[i], Color.white);
        return tb;
    }

    [Fact]
    public void TheBombHurtsABossByTheCharactersItSharesWithItEachCountedAsOftenAsTheBossHasIt() => Isolated.Run(() =>
    {
        GameHost host = RoadPlay.Loaded();
        RoadPlay.ForestBench(out ScreenForest forest);
        foreach (int type in new[] { Boss.bossSmallBug, Boss.bossBug })
        {
            Boss b = RoadPlay.Create(type, forest);
            Dictionary<char, int> glyphs = b.GetChars();
            int weight = 0;
            string all = "";
            foreach (KeyValuePair<char, int> g in glyphs)
            {
                weight += g.Value;
                all += new string(g.Key, g.Value);
            }
            char first = all[0];
            int n = all.Length + 4;
            // An undecorated bomb ('.') and characters the boss lacks do nothing.
            Assert.False(glyphs.ContainsKey('.') || glyphs.ContainsKey('#'));
            Assert.Equal(0, Calc.CalcTypeBombToBossDamage(Bomb(n, ""), b));
            Assert.Equal(0, Calc.CalcTypeBombToBossDamage(Bomb(n, new string('#', n)), b));
            // Each shared character is worth 1.2 * max HP / the boss's character count, and counts
            // at most as often as the boss has it.
            int one = Mathf.CeilToInt(glyphs[first] * 1.2f * b.maxHP / weight);
            Assert.Equal(one, Calc.CalcTypeBombToBossDamage(Bomb(n, new string(first, n)), b));
            // All of them: 120 % of its health, and more of them add nothing.
            Assert.Equal(Mathf.CeilToInt(1.2f * b.maxHP), Calc.CalcTypeBombToBossDamage(Bomb(n, all), b));
            Assert.Equal(Mathf.CeilToInt(1.2f * b.maxHP), Calc.CalcTypeBombToBossDamage(Bomb(n + all.Length, all + all), b));
            // The count is per bomb: the boss's own characters are not used up.
            Assert.Equal(glyphs, b.GetChars());
        }
        // Cells outside the bomb's shape (height 0) count for nothing.
        Boss small = RoadPlay.Create(Boss.bossSmallBug, forest);
        TypeBomb tb = Bomb(1, "");
        foreach (char ch in small.GetChars().Keys) tb.codes[1, 0] = ch;
        Assert.Equal(0, Calc.CalcTypeBombToBossDamage(tb, small));
    });
}
