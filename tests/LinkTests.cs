using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The parts nothing in the code starts, joined to the program's start: the scene settings of GameMain
// (startScreen, startShow, planetEdit, mapEditorEnabled) that the host passes with --set, the
// screenshot key F12, the sprite editor's F7 (RTF) and Esc (back to the title), the inventory's
// Print button, and the glyph dust a fallen boss adds to Globals.reses.
public class LinkTests
{
    // ---------------------------------------------------------------- helpers

    /// <summary>
    /// A fresh working folder, made the current one, as the folder the player is started from
    /// (Application.dataPath is its Assets/, as in Unity's editor; the tools write beside it).
    /// </summary>
    static string WorkDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "links-work-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
        return dir;
    }

    static GameHost BootTo(int screen, params (string, string)[] settings)
    {
        GameHost host = TestGame.Boot(null, settings);
        TestGame.WaitForScreen(host, screen);
        return host;
    }

    /// <summary>The world map with its editor on, started from a folder whose Assets/Scripts takes a save.</summary>
    static GameHost ToMapEditor(out string dir)
    {
        dir = WorkDir();
        Directory.CreateDirectory(Path.Combine(dir, "Assets", "Scripts"));
        GameHost host = BootTo(24, ("mapEditorEnabled", "true"), ("startScreen", "24"));
        host.Wait(1f);
        TestGame.WaitFor(host, "S - Save");
        return host;
    }

    // ---------------------------------------------------------------- scenes

    [Fact]
    public void AShowSceneNamedInTheSceneSettingsPlaysAfterTheLoad() => Isolated.Run(() =>
    {
        GameHost host = BootTo(4, ("startShow", "1"), ("startScreen", "4"));
        // InitShowOff gives the show screen the scene's number: the harpy attack.
        Assert.Equal(1, Globals.screens[4].ID);
        Assert.DoesNotContain("Crafting Resources", host.ScreenText());
        // The hero's gun shoots the harpy into sand, and the resources panel slides in.
        TestGame.WaitFor(host, "Crafting Resources", 15f);
        // The hair boss's timeline (scene 10's bubbles and hairs) is not this scene's.
        host.Wait(25f);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void TheBarsSceneCarriesBothHeroes() => Isolated.Run(() =>
    {
        GameHost host = BootTo(4, ("startShow", "8"), ("startScreen", "4"));
        host.Wait(3f);
        // The first hero (HeroIdle2_1, '@') stands on the bars beside the one with the sword ('S').
        Assert.Contains("@@@@@", host.ScreenText());
        Assert.Contains("SSSSSSS", host.ScreenText());
    });

    [Fact]
    public void TheHairBossSceneSpeaksItsBubblesToTheLast() => Isolated.Run(() =>
    {
        GameHost host = BootTo(4, ("startShow", "10"), ("startScreen", "4"));
        TestGame.WaitFor(host, Globals.S("msShow1").Substring(0, 8), 8f);
        TestGame.WaitFor(host, Globals.S("msShow8").Substring(0, 8), 30f);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void APumpkinShowStartsItsTimelineOnItsScreen() => Isolated.Run(() =>
    {
        GameHost host = BootTo(27, ("startScreen", "27"), ("startShow", "0"));
        // Show 0: the pumpkins rise and speak their bubbles in turn.
        string first = Globals.S("atpShow1_1").Substring(0, 8), second = Globals.S("atpShow1_2").Substring(0, 8);
        Assert.DoesNotContain(first, host.ScreenText());
        TestGame.WaitFor(host, first, 4f);
        TestGame.WaitFor(host, second, 3f);
    });

    [Fact]
    public void TheGrassScenarioRunsItsAttacksOnItsScreen() => Isolated.Run(() =>
    {
        GameHost host = BootTo(10, ("startScreen", "10"));
        ScreenGrass g = (ScreenGrass)Globals.screens[10];
        Assert.Equal(g.HP, g.hp);
        Assert.Contains(g.HP + "/" + g.HP, host.ScreenText());
        // The copter's fire jet starts at 1 s and burns the grass.
        host.Wait(8f);
        Assert.True(g.hp < g.HP);
        Assert.Contains(g.hp + "/" + g.HP, host.ScreenText());
    });

    // ---------------------------------------------------------------- the map editor

    [Fact]
    public void TheMapEditorEditsSavesMapDataAndReloads() => Isolated.Run(() =>
    {
        GameHost host = ToMapEditor(out string dir);
        int n = Globals.mapEditor.locations.Count;
        host.Press(Key.Delete);
        Assert.Equal(n - 1, Globals.mapEditor.locations.Count);

        host.Press(Key.S);
        string file = Path.Combine(dir, "Assets", "Scripts", "MapData.cs");
        Assert.True(File.Exists(file));
        string text = File.ReadAllText(file);
        Assert.Contains("public static class MapData", text);
        Assert.Equal(n - 1, text.Split("new MapLocation {").Length - 1);

        // F3 loads the map from the MapData the game was built with.
        host.Press(Key.F3);
        Assert.Equal(n, Globals.mapEditor.locations.Count);
    });

    [Fact]
    public void TheMapEditorPicksAPointAddsALocationWithARoadAndSavesTheMapTheGameBuilds() => Isolated.Run(() =>
    {
        GameHost host = ToMapEditor(out string dir);
        ScreenPlanet map = (ScreenPlanet)Globals.screens[24];
        MapEditor ed = Globals.mapEditor;
        int n = ed.locations.Count;

        // Point mode: a terrain point, its own lines, and no location read with its index.
        host.Hold(Key.LeftShift);
        host.Click(48, 15);
        host.Release(Key.LeftShift);
        host.Wait(0.5f);
        Assert.Equal(ScreenPlanet.SELECT_TYPE_POINT, map.selectedType);
        Assert.True(map.cursorZoneID >= n);
        TestGame.WaitFor(host, "Point: " + map.cursorZoneID, 1f);
        TestGame.WaitFor(host, "Height: ", 1f);

        // Enter: a new location with no road yet; "Path To:" lists nothing.
        host.Press(Key.Enter);
        host.Wait(2f);
        Assert.Equal(n + 1, ed.locations.Count);
        TestGame.WaitFor(host, "Location: New " + n, 1f);
        TestGame.WaitFor(host, "Path To:", 1f);

        // Ctrl+click on another location: a road to it, listed under "Path To:".
        int target = -1;
        for (int r = 0; r < GameHost.ROWS && target < 0; r++)
            for (int c = 0; c < GameHost.COLS && target < 0; c++)
            {
                int l = ed.PickZoneByMouseClick(c + 0.5f, GameHost.ROWS - 0.5f - r, map.sprt3D.x, map.sprt3D.y, map.sprt3D.scaleVector, map.curZoneRotQ);
                if (l > 0 && l < n) { target = l; host.Hold(Key.LeftCtrl); host.Click(c, r); host.Release(Key.LeftCtrl); }
            }
        Assert.True(ed.FindRoadByLocID(n, target) >= 0);
        Assert.Equal(new[] { target }, ed.locations[n].connectID);
        host.Wait(0.2f);
        Assert.StartsWith(ed.locations[target].tag, host.ScreenText().Split('\n')[5].Substring(2));

        // S writes what the game builds from: the same declarations as src/MapData.Data.cs.
        host.Press(Key.S);
        string saved = File.ReadAllText(Path.Combine(dir, "Assets", "Scripts", "MapData.cs"));
        string built = File.ReadAllText(Path.Combine(TestGame.RepoRoot(), "src", "MapData.Data.cs"));
        Func<string, string> head = t => t.Substring(t.IndexOf('\n'), t.IndexOf("LOCATIONS") - t.IndexOf('\n'));
        Assert.Equal(head(built), head(saved));
        Assert.Contains("tag = \"New " + n + "\"", saved);
        Assert.Contains("locationIndex1 = " + n + ", locationIndex2 = " + target + "}", saved);

        // F3: the built map again, and the selection back at 0.
        host.Press(Key.F3);
        host.Wait(0.5f);
        Assert.Equal(n, ed.locations.Count);
        TestGame.WaitFor(host, "Location: 0", 1f);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void WithoutTheSettingTheWorldMapHasNoEditor() => Isolated.Run(() =>
    {
        string dir = WorkDir();
        Directory.CreateDirectory(Path.Combine(dir, "Assets", "Scripts"));
        GameHost host = BootTo(24, ("startScreen", "24"));
        host.Wait(1f);
        int n = Globals.mapEditor.locations.Count;
        host.Press(Key.Delete);
        host.Press(Key.S);
        Assert.Equal(n, Globals.mapEditor.locations.Count);
        Assert.False(File.Exists(Path.Combine(dir, "Assets", "Scripts", "MapData.cs")));
        Assert.DoesNotContain("S - Save", host.ScreenText());
    });

    [Fact]
    public void AMapSaveWithNoScriptsFolderWritesNothingAndTheEditorGoesOn() => Isolated.Run(() =>
    {
        string dir = WorkDir();
        GameHost host = BootTo(24, ("mapEditorEnabled", "true"), ("startScreen", "24"));
        host.Wait(1f);
        int errors = host.errors;
        host.Press(Key.S);
        Assert.False(Directory.Exists(Path.Combine(dir, "Assets")));
        Assert.Equal(errors, host.errors);
        host.Press(Key.Delete);
        Assert.Equal(24, Globals.curScreenID);
    });

    // ---------------------------------------------------------------- the 3D point editor

    [Fact]
    public void ThePointEditorOnTheOldMapEditsThePlanetAndSavesIt() => Isolated.Run(() =>
    {
        string dir = WorkDir();
        GameHost host = BootTo(18, ("startScreen", "18"), ("planetEdit", "true"));
        host.Wait(2.5f);
        Sprite3D planet = ((ScreenMap)Globals.screens[18]).planet.sprt3D;
        Assert.Same(planet, Globals.sprtEditor3D);
        int first = planet.cursorPointID;
        host.Press(Key.RightArrow);
        int id = planet.cursorPointID;
        Assert.NotEqual(first, id);

        host.Type("Z");
        Assert.Equal('Z', planet.codes[id]);

        host.Press(Key.F2);
        string file = Path.Combine(dir, "sprt3d.txt");
        Assert.True(File.Exists(file));
        string[] lines = File.ReadAllLines(file);
        Assert.Equal(planet.codes.Count, lines.Length);
        Assert.StartsWith("90,", lines[id].Split(';')[1].TrimStart('+'));
    });

    [Fact]
    public void ThePointEditorOnTheIntroEditsTheWizard() => Isolated.Run(() =>
    {
        GameHost host = BootTo(20, ("planetEdit", "true"));
        host.Wait(0.5f);
        Sprite3D wizard = ((ScreenIntro)Globals.screens[20]).wizard3d;
        Assert.Same(wizard, Globals.sprtEditor3D);
        host.Type("Q");
        Assert.Equal('Q', wizard.codes[wizard.cursorPointID]);
    });

    [Fact]
    public void WithoutTheSettingTypingOnTheOldMapChangesNoPoint() => Isolated.Run(() =>
    {
        GameHost host = BootTo(18, ("startScreen", "18"));
        host.Wait(2.5f);
        Sprite3D planet = ((ScreenMap)Globals.screens[18]).planet.sprt3D;
        int id = planet.cursorPointID, code = planet.codes[id];
        host.Press(Key.RightArrow);
        host.Type("Z");
        Assert.Equal(id, planet.cursorPointID);
        Assert.Equal(code, planet.codes[id]);
    });

    // ---------------------------------------------------------------- the old world map, inventory, printer

    [Fact]
    public void TheOldMapLeadsToTheInventoryAndThePrinterAndBack() => Isolated.Run(() =>
    {
        GameHost host = BootTo(18, ("startScreen", "18"));
        host.Wait(2.5f);
        TestGame.WaitFor(host, Globals.S("locnameSea"));
        host.Press(Key.Tab);
        Assert.Equal(12, Globals.curScreenID);
        TestGame.WaitFor(host, Globals.S("lblPrintOrder"));
        host.Press(Key.P);
        Assert.Equal(13, Globals.curScreenID);
        host.Wait(0.5f);
        host.Press(Key.Escape);
        Assert.Equal(12, Globals.curScreenID);
        host.Wait(0.5f);
        host.Press(Key.Escape);
        Assert.Equal(18, Globals.curScreenID);

        // Its menu is the title, which it records as the screen to return to.
        host.Wait(2.5f);
        host.Press(Key.Escape);
        Assert.Equal(2, Globals.curScreenID);
        Assert.Equal(18, Globals.menuFrom);
    });

    [Fact]
    public void AFallenBossCreditsItsGlyphDustToTheResources() => Isolated.Run(() =>
    {
        // The old map's Visit on the sea: pre-battle, then Play.
        GameHost host = BootTo(18, ("startScreen", "18"));
        host.Wait(2.5f);
        host.Press(Key.Enter);
        TestGame.WaitForScreen(host, 23, 2f);
        host.Wait(1f);
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, 19, 2f);
        TextScreen sea = Globals.screens[19];
        for (int i = 0; i < 300 && sea.bosses.Count == 0; i++) host.Frame();
        Assert.Equal(0, Globals.reses.amount[Reses.resGLYPH_DUST]);
        // Killing a boss through play is the battle's job (its own tests); here it falls at once.
        Boss boss = sea.bosses[0];
        int dust = boss.resSet[Reses.resGLYPH_DUST];
        Assert.True(dust > 0);
        boss.MakeDead();
        host.Wait(2f);
        Assert.Equal(dust, Globals.reses.amount[Reses.resGLYPH_DUST]);
    });

    [Fact]
    public void TheInnsInventoryPrintsWhatTheResourcesPayForAndTheShopsOpenItToo() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        MapPlay.TravelTo(host, "locnameInn");
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_INN);
        host.Wait(1f);
        // The inn's inventory button (Tab): the party's things and the schematic the start bonus gave.
        host.Press(Key.Tab);
        Assert.Equal(12, Globals.curScreenID);
        host.Wait(1f);
        Assert.Contains("15/15", host.ScreenText());
        Schematic s = Globals.schematicsHave[0];
        Assert.Contains(Globals.S(s.nameRes), host.ScreenText());
        int cost = s.resSet[Reses.resGLYPH_DUST];
        Assert.True(cost > 0);
        // Glyph dust as fallen bosses leave it (covered where they fall): one short.
        Globals.reses.Add(Reses.resGLYPH_DUST, cost - 1, true);
        int things = Globals.thingList.Count;

        host.Press(Key.P);
        Assert.Equal(13, Globals.curScreenID);
        host.Wait(0.5f);
        ScreenPrint print = (ScreenPrint)Globals.screens[13];
        Assert.Same(s, print.selectedSch);
        // Short of dust: no print.
        host.Press(Key.Enter);
        host.Wait(3f);
        Assert.False(print.printingAllFlag);
        Assert.Equal(cost - 1, Globals.reses.amount[Reses.resGLYPH_DUST]);
        Assert.Equal(things, Globals.thingList.Count);

        Globals.reses.Add(Reses.resGLYPH_DUST, 1, true);
        host.Press(Key.Enter);
        Assert.True(print.printingAllFlag);
        Assert.Equal(0, Globals.reses.amount[Reses.resGLYPH_DUST]);
        for (int i = 0; i < 1200 && Globals.thingList.Count == things; i++) host.Frame();
        Assert.Equal(things + 1, Globals.thingList.Count);

        // Back, back: the inn again.
        host.Wait(0.5f);
        host.Press(Key.Escape);
        Assert.Equal(12, Globals.curScreenID);

        // Twenty things more: Delete scrolls a row at a time until the last row shows, and no further.
        for (int i = 0; i < 20; i++) Globals.thingList.Add(Thing.CreateThing(Thing.thngInjector, ThingInjector.thngInjectorTonic));
        ScreenInventory inv = (ScreenInventory)Globals.screens[12];
        for (int i = 0; i < 12; i++) { host.Press(Key.Delete); host.Frame(); }
        Assert.InRange(Globals.thingList.Count - inv.invStartThingID, 10, 12);
        host.Wait(0.5f);
        host.Press(Key.Escape);
        Assert.Equal(Globals.SCREEN_INN, Globals.curScreenID);

        // The shops' button opens the same inventory, and Back returns to the shops.
        host.Wait(1f);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        host.Wait(1f);
        MapPlay.TravelTo(host, "locnameShops");
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_SHOP);
        host.Wait(1f);
        host.Press(Key.Tab);
        Assert.Equal(12, Globals.curScreenID);
        host.Wait(0.5f);
        host.Press(Key.Escape);
        Assert.Equal(Globals.SCREEN_SHOP, Globals.curScreenID);
    });

    // ---------------------------------------------------------------- screenshot, RTF, sprite editor

    [Fact]
    public void F12WritesAScreenshotPng() => Isolated.Run(() =>
    {
        string dir = WorkDir();
        GameHost host = BootTo(20);
        host.Press(Key.F12);
        string[] files = Directory.GetFiles(Path.Combine(dir, "Screenshots"), "screen_*.png");
        Assert.Single(files);
        byte[] png = File.ReadAllBytes(files[0]);
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8).ToArray());
        // IHDR: width and height of the screen.
        Assert.Equal(Screen.width, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
        Assert.Equal(Screen.height, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
    });

    [Fact]
    public void F7InTheSpriteEditorWritesTheSpriteAsRtf() => Isolated.Run(() =>
    {
        string dir = WorkDir();
        GameHost host = TestGame.ToTitle();
        host.Press(Key.E);
        Assert.Equal(5, Globals.curScreenID);
        host.Wait(0.5f);
        host.Type("Q");
        host.Press(Key.F7);
        string[] files = Directory.GetFiles(Path.Combine(dir, "Screenshots"), "text_*.rtf");
        Assert.Single(files);
        string rtf = File.ReadAllText(files[0]);
        Assert.StartsWith("{\\rtf1", rtf);
        Assert.Contains(" Q", rtf);
        ScreenEditor ed = (ScreenEditor)Globals.screens[5];
        Assert.Equal(ed.frameHeight - 1, rtf.Split("\\line").Length - 1);
    });

    [Fact]
    public void EscLeavesTheSpriteEditorForTheTitle() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        host.Press(Key.E);
        Assert.Equal(5, Globals.curScreenID);
        host.Wait(0.5f);
        host.Press(Key.Escape);
        Assert.Equal(2, Globals.curScreenID);
        TestGame.WaitFor(host, "Play", 3f);
    });

    [Fact]
    public void InTheSpriteEditorEscFirstClosesTheFrameTimeLineAndThePreview() => Isolated.Run(() =>
    {
        GameHost host = TestGame.ToTitle();
        host.Press(Key.E);
        host.Wait(0.5f);
        ScreenEditor ed = (ScreenEditor)Globals.screens[5];
        host.Press(Key.Tab);
        Assert.True(ed.modalEditLineActivated);
        host.Press(Key.Escape);
        Assert.False(ed.modalEditLineActivated);
        Assert.Equal(5, Globals.curScreenID);

        host.Press(Key.RightShift);
        Assert.True(ed.showOffFlag);
        host.Press(Key.Escape);
        Assert.False(ed.showOffFlag);
        Assert.Equal(5, Globals.curScreenID);

        host.Press(Key.Escape);
        Assert.Equal(2, Globals.curScreenID);
    });
}
