using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The jobs that need no battle: the intro, the title's first launch, its options, badge codes,
// extras and roadmap, the sprite editor and the global keys. (Boot, the Esc skip and Quit are in
// StartTests; the editor's way back and F7 in LinkTests.)
public class TitleTests
{
    // ---------------------------------------------------------------- helpers

    const string DATA_ENV = "TITLE_TESTS_DATA";

    static string NewDataDir()
    {
        return Path.Combine(Path.GetTempPath(), "title-test-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>Opens the options panel from the menu and waits for its slide to end.</summary>
    static void OpenOptions(GameHost host)
    {
        host.Press(Key.Tab);
        host.Wait(1.2f);
        Assert.Equal(1, ((ScreenTitle)Globals.screens[2]).mode);
    }

    /// <summary>
    /// Clicks the middle of an enabled button of the current screen. (The menu's labels sway, so
    /// their printout can drop a letter where two glyphs share a cell; the button's box stays.)
    /// </summary>
    static void ClickButton(GameHost host, string strID)
    {
        Button b = Globals.curScreen.buttons.Find(x => x.enabled && x.strID == strID);
        Assert.True(b != null, "no button " + strID + " on screen " + Globals.curScreenID);
        float col = b.left + (b.x - b.crX) + b.cols * 0.5f;
        float y = b.top + (b.y - b.crY) + 1 - b.rows * 0.5f;
        host.Click(col, GameHost.ROWS - 0.5f - y);
    }

    static ScreenEditor OpenEditor(GameHost host)
    {
        host.Press(Key.E);
        Assert.Equal(5, Globals.curScreenID);
        host.Wait(0.5f);
        return (ScreenEditor)Globals.screens[5];
    }

    static void Ctrl(GameHost host, Key key)
    {
        host.Hold(Key.LeftCtrl);
        host.Press(key);
        host.Release(Key.LeftCtrl);
    }

    /// <summary>The glyphs of one row of the editor's current frame ('.' for an empty cell).</summary>
    static string EditorRow(ScreenEditor ed, int y)
    {
        char[] cs = new char[ed.frameWidth];
        for (int x = 0; x < ed.frameWidth; x++)
        {
            char c = ed.buffChr[ed.curFrame][y][x];
            cs[x] = c == '\0' ? '.' : c;
        }
        return new string(cs);
    }

    // ---------------------------------------------------------------- the intro

    [Fact]
    public void TheIntroPlaysItsStagesThenTheTitleAppears() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        TestGame.WaitForScreen(host, 20);
        ScreenIntro intro = (ScreenIntro)Globals.screens[20];
        // Each stage once, in order: the antenna's caption and first rays, the face, the antenna
        // again (rays, focusing, vibrating), the face again, which dispels and turns into sand.
        List<string> stages = new List<string>();
        void Note(string s) { if (stages.Count == 0 || stages[stages.Count - 1] != s) stages.Add(s); }
        for (int i = 0; i < 40 * 60 && Globals.curScreenID == 20; i++)
        {
            string s = intro.mode == ScreenIntro.MODE_FACE_1 ? "face" + intro.curRotListID : intro.mode + "/" + intro.antMode;
            if (intro.wizard3d.dispelFlag) s = "dispel";
            if (intro.lineToSandStatus > 0) s = "sand";
            Note(s);
            host.Frame();
        }
        Assert.Equal(new[] { "0/0", "0/1", "0/2", "0/3", "face0", "2/4", "2/5", "2/6", "face1", "dispel", "sand" }, stages);
        // The intro's end is the skip: the title comes up with its own appearing animation.
        Assert.Equal(2, Globals.curScreenID);
        Assert.True(((ScreenTitle)Globals.screens[2]).afterIntroFlag);
        TestGame.WaitFor(host, Globals.S("lblSelLng").Split(' ')[0], 6f);
    });

    [Fact]
    public void TheIntroTintsTheRoomWhileTheFaceShowsUnlessTheSchemeWasChosen()
    {
        Isolated.Run(() =>
        {
            GameHost host = TestGame.Boot();
            TestGame.WaitForScreen(host, 20);
            ScreenIntro intro = (ScreenIntro)Globals.screens[20];
            for (int i = 0; i < 15 * 60 && intro.mode != ScreenIntro.MODE_FACE_1; i++) host.Frame();
            Assert.Equal(4, Globals.curColorScheme);
            // Skipping in the middle of the face gives the player's scheme back.
            host.Press(Key.Escape);
            Assert.Equal(2, Globals.curScreenID);
            Assert.Equal(0, Globals.curColorScheme);
        });
        Isolated.Run(() =>
        {
            GameHost host = TestGame.Boot();
            // G works on the boot screen too.
            host.Wait(0.5f);
            Assert.Equal(1, Globals.curScreenID);
            host.Press(Key.G);
            Assert.Equal(1, Globals.curColorScheme);
            TestGame.WaitForScreen(host, 20);
            ScreenIntro intro = (ScreenIntro)Globals.screens[20];
            for (int i = 0; i < 15 * 60 && intro.mode != ScreenIntro.MODE_FACE_1; i++) host.Frame();
            Assert.Equal(ScreenIntro.MODE_FACE_1, intro.mode);
            Assert.Equal(1, Globals.curColorScheme);
            host.Press(Key.Escape);
            Assert.Equal(1, Globals.curColorScheme);
        });
    }

    // ---------------------------------------------------------------- first launch

    [Fact]
    public void FirstLaunchChoicesOfLanguageAndGlowHoldOnTheNextLaunch()
    {
        Environment.SetEnvironmentVariable(DATA_ENV, NewDataDir());
        Isolated.Run(() =>
        {
            GameHost host = TestGame.Boot(Environment.GetEnvironmentVariable(DATA_ENV));
            TestGame.WaitForScreen(host, 20);
            host.Press(Key.Escape);
            host.Wait(4f);
            Assert.Equal(0, Globals.firstLaunchStep);
            Assert.True(Globals.I_AM_DEMO);
            Assert.Contains("Demo Version", host.ScreenText());
            Assert.Contains("English", host.ScreenText());
            host.Press(Key.L);
            Assert.Equal("ru", Globals.curLNG);
            Assert.Contains("Русский", host.ScreenText());
            host.Press(Key.Enter);
            Assert.Equal(1, Globals.firstLaunchStep);
            host.Wait(0.5f);
            // The glow step shows the pluses of the amount chosen, above Proceed; right is one more.
            Assert.Equal("++", host.ScreenText().Split('\n')[16].Substring(67, 2));
            host.Press(Key.RightArrow);
            Assert.Equal(1, Globals.fontGlowAmount);
            Assert.Equal("+++", host.ScreenText().Split('\n')[16].Substring(67, 3));
            host.Press(Key.Enter);
            Assert.Equal(2, Globals.firstLaunchStep);
            TestGame.WaitFor(host, "Играть");
            Assert.Equal("ru", PlayerPrefs.GetString("LNG", ""));
            Assert.Equal(1, PlayerPrefs.GetInt("GLOW_AMOUNT", 0));
        });
        Isolated.Run(() =>
        {
            GameHost host = TestGame.Boot(Environment.GetEnvironmentVariable(DATA_ENV));
            Assert.Equal(2, Globals.firstLaunchStep);
            Assert.Equal("1_Latin", Globals.curFontID);
            TestGame.WaitForScreen(host, 20);
            host.Press(Key.Escape);
            // No language or glow step this time: the menu comes up, in Russian.
            TestGame.WaitFor(host, "Играть");
            Assert.Equal("ru", Globals.curLNG);
        });
    }

    [Fact]
    public void TheFirstLaunchStepsTakeOneEnterEachAndShowNoMenu() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        TestGame.WaitForScreen(host, 20);
        host.Press(Key.Escape);
        host.Wait(4f);
        // The menu's keys do nothing before the steps are done.
        host.Press(Key.P);
        host.Press(Key.Tab);
        Assert.Equal(2, Globals.curScreenID);
        Assert.Equal(0, ((ScreenTitle)Globals.screens[2]).mode);
        // Arrows choose the language too; with two languages both ways lead to the other one.
        host.Press(Key.LeftArrow);
        Assert.Equal("ru", Globals.curLNG);
        host.Press(Key.K);
        Assert.Equal("en", Globals.curLNG);
        // A second Enter straight after the first passes the language step only: the glow step's
        // Proceed waits 0.2 s.
        host.Press(Key.Enter);
        host.Press(Key.Enter);
        Assert.Equal(1, Globals.firstLaunchStep);
        // The glow wraps both ways: 2, 3, then round to 1.
        host.Press(Key.LeftArrow);
        Assert.Equal(3, Globals.fontGlowAmount);
        host.Press(Key.LeftArrow);
        Assert.Equal(1, Globals.fontGlowAmount);
        host.Press(Key.RightArrow);
        Assert.Equal(3, Globals.fontGlowAmount);
        Assert.Equal("3_Latin", Globals.curFontID);
        host.Wait(0.3f);
        host.Press(Key.Enter);
        Assert.Equal(2, Globals.firstLaunchStep);
        Assert.Equal(3, PlayerPrefs.GetInt("GLOW_AMOUNT", 0));
    });

    // ---------------------------------------------------------------- options

    [Fact]
    public void OptionsChangeGlowColoursLanguageAndVolumes() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        OpenOptions(host);
        TestGame.WaitFor(host, "Back", 1f);

        host.Press(Key.Digit1);
        Assert.Equal(3, Globals.fontGlowAmount);
        Assert.Equal("3_Latin", Globals.curFontID);
        host.Press(Key.Digit3);
        Assert.Equal("1_Latin", Globals.curFontID);

        // Colour schemes run 0-7 and wrap.
        host.Press(Key.T);
        Assert.Equal(7, Globals.curColorScheme);
        host.Press(Key.Y);
        Assert.Equal(0, Globals.curColorScheme);
        host.Press(Key.Y);
        Assert.Equal(1, Globals.curColorScheme);

        host.Press(Key.L);
        Assert.Equal("ru", Globals.curLNG);
        Assert.Contains("Назад", host.ScreenText());
        Assert.DoesNotContain("Back", host.ScreenText());

        host.Press(Key.H);
        Assert.Equal(9, Globals.optionsLabelsMusicID);
        Assert.Equal(0.9f, Globals.music.volume, 3);
        Assert.Contains("90%", host.ScreenText());
        host.Press(Key.F);
        host.Press(Key.F);
        Assert.Equal(0.8f, Globals.sounds.volume, 3);
        Assert.Contains("80%", host.ScreenText());

        host.Press(Key.Escape);
        host.Wait(1.2f);
        Assert.Equal(0, ((ScreenTitle)Globals.screens[2]).mode);
        TestGame.WaitFor(host, "Играть", 1f);

        Assert.Equal(1, PlayerPrefs.GetInt("GLOW_AMOUNT", 0));
        Assert.Equal(1, PlayerPrefs.GetInt("CLR_MODE", -1));
        Assert.Equal("ru", PlayerPrefs.GetString("LNG", ""));
        Assert.Equal(9, PlayerPrefs.GetInt("MUSIC", -1));
        Assert.Equal(8, PlayerPrefs.GetInt("SOUND", -1));
    });

    [Fact]
    public void VolumesStopAtZeroAndTenAndALimitStoresNothing() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        OpenOptions(host);
        Assert.Equal(10, Globals.optionsLabelsMusicID);
        host.Press(Key.J);
        Assert.Equal(10, Globals.optionsLabelsMusicID);
        Assert.False(PlayerPrefs.HasKey("MUSIC"));
        for (int i = 0; i < 12; i++) host.Press(Key.H);
        Assert.Equal(0, Globals.optionsLabelsMusicID);
        Assert.Equal(0f, Globals.music.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("MUSIC", -1));
        host.Press(Key.J);
        Assert.Equal(0.1f, Globals.music.volume, 3);
    });

    [Fact]
    public void OptionArrowsWorkOnlyOnTheOpenPanelAndWrapRoundTheirRows() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        ScreenTitle title = (ScreenTitle)Globals.screens[2];
        // On the menu the glow digits and arrows change nothing.
        host.Press(Key.Digit3);
        host.Press(Key.RightArrow);
        Assert.Equal(2, Globals.fontGlowAmount);
        Assert.Equal(0, title.optCurPosID);

        OpenOptions(host);
        // Right on the glow row: one plus more, from "+++" (amount 1) round to "+" (3); left back.
        host.Press(Key.RightArrow);
        Assert.Equal(1, Globals.fontGlowAmount);
        host.Press(Key.RightArrow);
        Assert.Equal(3, Globals.fontGlowAmount);
        host.Press(Key.LeftArrow);
        Assert.Equal(1, Globals.fontGlowAmount);
        host.Press(Key.LeftArrow);
        Assert.Equal(2, Globals.fontGlowAmount);
        Assert.Equal("2_Latin", Globals.curFontID);
        // Up from the first row wraps to the last (sound); left lowers the sound.
        host.Press(Key.UpArrow);
        Assert.Equal(4, title.optCurPosID);
        host.Press(Key.LeftArrow);
        Assert.Equal(9, Globals.optionsLabelsSoundID);
        Assert.Equal(10, Globals.optionsLabelsMusicID);
        // Down wraps back to the glow row.
        host.Press(Key.DownArrow);
        Assert.Equal(0, title.optCurPosID);
    });

    // ---------------------------------------------------------------- badge codes

    [Fact]
    public void TypingABadgeCodeOnTheMenuTogglesItsBadge() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        // The build holds no codes: typing changes nothing.
        Assert.Empty(Globals._codes);
        host.Type("QUOX");
        Assert.Equal(-1, Globals.badgeID);

        Globals._codes = new string[] { "QUOX" };
        host.Type("QUOX");
        Assert.Equal(0, Globals.badgeID);
        Assert.Equal(0, PlayerPrefs.GetInt("BADGE", -9));
        host.Frame();
        Assert.Contains("Playtester", host.ScreenText());
        host.Type("QUOX");
        Assert.Equal(-1, Globals.badgeID);
        Assert.Equal(-1, PlayerPrefs.GetInt("BADGE", -9));
        host.Frame();
        Assert.DoesNotContain("Playtester", host.ScreenText());
    });

    [Fact]
    public void ABadgeCodeMatchesInAnyCaseAtTheEndOfTheTypingAndAWrongOneDoesNothing() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        Globals._codes = new string[] { "QUOX", "ZBRN" };
        host.Type("QUOZ");
        host.Type("XQUO");
        Assert.Equal(-1, Globals.badgeID);
        Assert.False(PlayerPrefs.HasKey("BADGE"));
        // Lower case, after other letters, split over two inputs.
        host.Type("zzzzzzzzqu");
        host.Type("ox");
        Assert.Equal(0, Globals.badgeID);
        // Another code changes the badge rather than clearing it.
        host.Type("ZBRN");
        Assert.Equal(1, Globals.badgeID);
    });

    // ---------------------------------------------------------------- extras and roadmap

    [Fact]
    public void ExtrasShowCreditsThanksAndTheDlcLinkAndTheRoadmapItsStages() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        ClickButton(host, "btnExtras");
        Assert.Equal(28, Globals.curScreenID);
        TestGame.WaitFor(host, Globals.S("creditsLine2"), 5f);
        int urls = Application.openedURLs.Count;
        host.Press(Key.Space);
        Assert.Equal(urls + 1, Application.openedURLs.Count);
        host.Press(Key.Tab);
        TestGame.WaitFor(host, "Supporter", 15f);
        // The first name of the shuffled list scrolls in too.
        TestGame.WaitFor(host, ((ScreenExtras)Globals.screens[28]).thanksList[0], 15f);
        host.Press(Key.Escape);
        Assert.Equal(2, Globals.curScreenID);

        host.Wait(0.5f);
        ClickButton(host, "btnRoadmap");
        Assert.Equal(29, Globals.curScreenID);
        TestGame.WaitFor(host, Globals.S("roadmapOne"), 10f);
        host.Press(Key.Escape);
        Assert.Equal(2, Globals.curScreenID);
        TestGame.WaitFor(host, "Play", 2f);
    });

    [Fact]
    public void OnTheThanksTabSpaceOpensNoLinkAndTheTabsSwitchByClick() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        ClickButton(host, "btnExtras");
        TestGame.WaitFor(host, Globals.S("btnExtrasThanks"), 3f);
        ScreenExtras ex = (ScreenExtras)Globals.screens[28];
        TestGame.ClickText(host, Globals.S("btnExtrasThanks"));
        Assert.Equal(ScreenExtras.TAB_THANKS, ex.curTabID);
        host.Frame();
        int urls = Application.openedURLs.Count;
        host.Press(Key.Space);
        Assert.Equal(urls, Application.openedURLs.Count);
        // Leaving on the thanks tab comes back to it.
        host.Press(Key.Escape);
        host.Wait(0.5f);
        ClickButton(host, "btnExtras");
        Assert.Equal(ScreenExtras.TAB_THANKS, ex.curTabID);
        TestGame.ClickText(host, Globals.S("btnExtrasCredits"));
        Assert.Equal(ScreenExtras.TAB_CREDITS, ex.curTabID);
        TestGame.WaitFor(host, Globals.S("creditsLine2"), 5f);
    });

    [Fact]
    public void TheFeedbackButtonOpensTheFormOfTheLanguage() => Isolated.Run(() =>
    {
        StringWriter log = new StringWriter();
        Console.SetError(log);
        GameHost host = TestGame.ToTitle();
        ClickButton(host, "lblFeedback");
        Assert.Contains("_EN/", Application.openedURLs[Application.openedURLs.Count - 1]);
        // The address is in the log, where a run shows it.
        Assert.Contains("OpenURL: " + Application.openedURLs[Application.openedURLs.Count - 1], log.ToString());
        OpenOptions(host);
        host.Press(Key.L);
        host.Press(Key.Escape);
        host.Wait(1.2f);
        ClickButton(host, "lblFeedback");
        Assert.Contains("_RU/", Application.openedURLs[Application.openedURLs.Count - 1]);
    });

    // ---------------------------------------------------------------- the sprite editor

    [Fact]
    public void TheSpriteEditorDrawsUndoesRedoesAndExportsAndImportsByTheClipboard() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        ScreenEditor ed = OpenEditor(host);
        host.Type("Hi");
        Assert.StartsWith("Hi........", EditorRow(ed, 0));
        Assert.Contains("Hi", host.ScreenText());

        Ctrl(host, Key.Z);
        Assert.Equal("H.........", EditorRow(ed, 0));
        Ctrl(host, Key.Y);
        Assert.Equal("Hi........", EditorRow(ed, 0));

        host.Press(Key.F5);
        Assert.Contains("+ TestSprite 10 10 5", GUIUtility.systemCopyBuffer);
        host.Type("!");
        Assert.Equal("Hi!.......", EditorRow(ed, 0));
        host.Press(Key.F6);
        Assert.Equal("Hi........", EditorRow(ed, 0));
        host.Frame();
        Assert.DoesNotContain("Hi!", host.ScreenText());
        // The import can be undone.
        Ctrl(host, Key.Z);
        Assert.Equal("Hi!.......", EditorRow(ed, 0));

        // A selection made leftwards from the right edge, then left by moving the cursor: Ctrl+C
        // copies nothing and the editor goes on.
        string copied = ed.clipboard;
        host.Press(Key.End);
        host.Hold(Key.LeftShift);
        for (int i = 0; i < 4; i++) host.Press(Key.LeftArrow);
        host.Release(Key.LeftShift);
        for (int i = 0; i < 3; i++) host.Press(Key.RightArrow);
        Ctrl(host, Key.C);
        Assert.Equal(copied, ed.clipboard);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void EditorUndoAndRedoStopAtTheirEndsAndANewEditDropsTheRedo() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        ScreenEditor ed = OpenEditor(host);
        Ctrl(host, Key.Z);
        Ctrl(host, Key.Y);
        Assert.Equal("..........", EditorRow(ed, 0));

        host.Type("Hi");
        Ctrl(host, Key.Z);
        Ctrl(host, Key.Z);
        Assert.Equal("..........", EditorRow(ed, 0));
        Ctrl(host, Key.Z);
        Assert.Equal("..........", EditorRow(ed, 0));
        Ctrl(host, Key.Y);
        Assert.Equal("H.........", EditorRow(ed, 0));
        // A new edit here: "i" can no longer be redone.
        host.Type("o");
        Ctrl(host, Key.Y);
        Assert.Equal("H.o.......", EditorRow(ed, 0));
    });

    [Fact]
    public void TypingStopsAtTheRightEdgeAndAClipboardWithNoSpriteImportsNothing() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        ScreenEditor ed = OpenEditor(host);
        host.Type("abcdefghijkl");
        // The cursor stays on the last column, which takes each further character.
        Assert.Equal("abcdefghil", EditorRow(ed, 0));
        Assert.Equal(ed.frameWidth - 1, ed.cursorX);

        GUIUtility.systemCopyBuffer = "some text that is no sprite";
        host.Press(Key.F6);
        Assert.Equal("abcdefghil", EditorRow(ed, 0));
        Assert.Equal(5, ed.framesCount);
        Assert.Equal(10, ed.frameHeight);
    });

    // ---------------------------------------------------------------- global keys

    [Fact]
    public void GAndTheNumpadDigitsChangeSchemeAndGlowOnEveryScreen() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        host.Press(Key.G);
        Assert.Equal(1, Globals.curColorScheme);
        host.Press(Key.Numpad1);
        Assert.Equal(1, Globals.fontGlowAmount);
        Assert.Equal("1_Latin", Globals.curFontID);

        ClickButton(host, "btnRoadmap");
        Assert.Equal(29, Globals.curScreenID);
        host.Press(Key.Numpad3);
        Assert.Equal("3_Latin", Globals.curFontID);
        host.Press(Key.Numpad2);
        Assert.Equal("2_Latin", Globals.curFontID);
        // Eight presses go round all eight schemes.
        for (int i = 0; i < 8; i++) host.Press(Key.G);
        Assert.Equal(1, Globals.curColorScheme);
        host.Press(Key.G);
        Assert.Equal(2, Globals.curColorScheme);
    });
}
